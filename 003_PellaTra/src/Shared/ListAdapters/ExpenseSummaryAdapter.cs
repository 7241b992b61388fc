/*
 * Renders expenses as grouped rows, where an entry with ExpenseId 0 is a section header whose
 * title comes from Notes. Expense types are read once from the database when the adapter is built.
 * Each ordinary row looks up its description among them by type id. Headers show only the
 * description across the full display width. Ordinary rows are indented further and split the
 * width among description, amount and date. All widths come from the display width, not the
 * parent's.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using Java.Lang;

namespace PellaTra.ListAdapters
{
    class ExpenseSummaryAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        private readonly Android.Runtime.JavaList<Expense> Objects;
        private readonly Android.Runtime.JavaList<ExpenseType> ExpenseTypes;

        public ExpenseSummaryAdapter(Activity activity, Android.Runtime.JavaList<Expense> objects)
        {
            Activity = activity;
            Objects = objects;
            // Loaded only here, so a type added after the adapter is built shows as unknown until
            // a new adapter is made.
            ExpenseTypes = DbLogic.GetExpenseTypes();
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return CommonLogic.ToJavaObject<Expense>(Objects[position]);
        }

        public override long GetItemId(int position)
        {
            return Objects[position].ExpenseId;
        }

        public override int Count => Objects.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var expenseItem = Objects[position];
            var v = convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.expense_summary_row, parent, false);
            // Keeps the row's existing layout params, so setting LeftMargin below changes the row
            // without assigning new params.
            var llRow = (LinearLayout.LayoutParams)v.FindViewById<LinearLayout>(Resource.Id.vwRow).LayoutParameters;
            var txtDescription = v.FindViewById<TextView>(Resource.Id.txtDescription);
            var txtValue = v.FindViewById<TextView>(Resource.Id.txtValue);
            var txtDate = v.FindViewById<TextView>(Resource.Id.txtDate);
            var displayWidth = CommonLogic.GetDisplayWidth(Activity);

            //this is a section row
            if (expenseItem.ExpenseId == 0)
            {
                // Headers sit at 5 dp and ordinary rows at 10 dp, so items appear indented under
                // their section.
                llRow.LeftMargin = CommonLogic.DpToInt(Activity, 5);
                txtDescription.Text = expenseItem.Notes;
                TextViewCompat.SetTextAppearance(txtDescription, Resource.Style.ExpenseSummaryHeader);
                // A header's description takes the full display width, since the value and date
                // columns are hidden.
                txtDescription.SetWidth(displayWidth);
                txtValue.Visibility = ViewStates.Gone;
                txtDate.Visibility = ViewStates.Gone;
                return v;
            }

            //get the matching expense type
            llRow.LeftMargin = CommonLogic.DpToInt(Activity, 10);
            // Matches on type id against the list loaded in the constructor; the first match wins
            // if ids repeat.
            var et = ExpenseTypes.FirstOrDefault(p => p.ExpenseTypeId == expenseItem.ExpenseTypeId);

            if (et == null)
            {
                // Shown when no loaded expense type has this expense's type id.
                txtDescription.Text = "???";
            }
            else
            {
                txtDescription.Text = et.Description;
            }

            // "C" formats with the current culture's currency symbol and decimals. The date shows
            // only day and month, day first.
            txtValue.Text = expenseItem.Value.ToString("C");
            txtDate.Text = expenseItem.Date.ToString("dd/MM");

            TextViewCompat.SetTextAppearance(txtDescription, Resource.Style.ExpenseSummaryRow);
            TextViewCompat.SetTextAppearance(txtValue, Resource.Style.ExpenseSummaryRow);
            TextViewCompat.SetTextAppearance(txtDate, Resource.Style.ExpenseSummaryRow);

            // The columns take 60%, 20% and 15% of the display width. On a 1080 px display that is
            // 648, 216 and 162 px, leaving 5% spare.
            txtDescription.SetWidth((int)(displayWidth * 0.6));
            txtValue.SetWidth((int)(displayWidth * 0.2));
            txtDate.SetWidth((int)(displayWidth * 0.15));

            return v;
        }
    }
}
