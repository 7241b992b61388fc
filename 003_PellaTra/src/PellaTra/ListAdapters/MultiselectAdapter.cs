/*
 * Shows a list of checkable options and keeps each option's Checked flag in step with its
 * checkbox. GetView tags each checkbox with its option's Id; the shared change handler looks the
 * option up by that Id, stores the new state and raises OptionCheckChanged. AnySelected, Selected
 * and SelectedCount read the options' current Checked flags.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using PellaTra.Logic;
using PellaTra.ViewHolders;
using System;
using System.Linq;

namespace PellaTra.ListAdapters
{
    public class MultiselectAdapter : BaseAdapter<MultiselectAdapter.MultiSelectOption>
    {
        protected readonly Activity Activity;
        protected readonly Android.Runtime.JavaList<MultiSelectOption> Options;

        // Exposed event
        public event OptionCheckChangedHandler OptionCheckChanged;

        public bool AnySelected => Options.Any(o => o.Checked);

        /// <summary>
        /// Joins the checked options' Text in list order, e.g. checked "Red" and "Blue" give
        /// "Red~Blue"; a null Text adds an empty entry.
        /// </summary>
        public string Selected => string.Join("~", Options.Where(o => o.Checked));

        public int SelectedCount => Options.Count(o => o.Checked);

        public class MultiSelectOption
        {
            public int Id { get; set; }
            public string? Text { get; set; }
            public bool Checked { get; set; }

            public override string ToString() => Text ?? string.Empty;
        }

        public delegate void OptionCheckChangedHandler(MultiSelectOption option);

        public MultiselectAdapter(Activity activity, Android.Runtime.JavaList<MultiSelectOption> options)
        {
            Activity = activity;
            Options = options;
        }

        /// <summary>
        /// Returns null when no option has that Id; with duplicate Ids the first match wins.
        /// </summary>
        private MultiSelectOption GetOptionById(int Id)
        {
            return Options.FirstOrDefault(o => o.Id == Id);
        }

        public override int Count => Options.Count;

        public override Java.Lang.Object GetItem(int Position) => Options[Position].ToJavaObject<MultiSelectOption>();

        public override MultiSelectOption this[int Position] => Options[Position];

        /// <summary>
        /// Row ids come from the option's Id, not its position.
        /// </summary>
        public override long GetItemId(int Position) => Options[Position].Id;

        public override View GetView(int Position, View ConvertView, ViewGroup Parent)
        {
            SurveyMultiSelectViewHolder viewHolder;
            var row = (LinearLayout)(ConvertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.SurveyMultiSelectRow, Parent, false));

            // A holder is built only for a newly inflated row and stored in its Tag, so recycled
            // rows skip the view lookups.
            if (ConvertView == null)
            {
                viewHolder = new SurveyMultiSelectViewHolder();
                viewHolder.TxtDescription = row.FindViewById<TextView>(Resource.Id.txtDescription);
                viewHolder.ChkBoxSelected = row.FindViewById<CheckBox>(Resource.Id.chkSelected);
                row.Tag = viewHolder;
            }
            else
            {
                viewHolder = (SurveyMultiSelectViewHolder)row.Tag;
            }

            var option = Options[Position];
            // A null option leaves the row as it was, including content from the option it last
            // showed.
            if (option == null)
            {
                return row;
            }

            viewHolder.TxtDescription.Text = option.Text;
            // The Id on the checkbox lets the handler find the option wherever the recycled row
            // now sits.
            viewHolder.ChkBoxSelected.Tag = option.Id;

            // Removing before adding keeps a recycled checkbox to a single subscription; the
            // handler is attached before Checked is set, so binding a row whose box state differs
            // raises OptionCheckChanged with the option's existing value.
            viewHolder.ChkBoxSelected.CheckedChange -= this.ChkSelectedOnCheckedChange;
            viewHolder.ChkBoxSelected.CheckedChange += this.ChkSelectedOnCheckedChange;
            viewHolder.ChkBoxSelected.Checked = option.Checked;

            return row;
        }

        private void ChkSelectedOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            // Only checkbox senders are handled, since the option Id is read from the checkbox
            // Tag.
            if (!(sender is CheckBox))
            {
                return;
            }

            var option = GetOptionById((int)((CheckBox)sender).Tag);
            option.Checked = args.IsChecked;
            OptionCheckChanged?.Invoke(option);
        }
    }
}
