/*
 * Lists team employees from an id-to-name dictionary, each with a checkbox, and reports which of
 * them are ticked. The constructor copies each pair into an EmployeeDetail that starts unchecked,
 * in the dictionary's enumeration order. GetView stores the employee id in the checkbox Tag and
 * attaches a handler, which reads that id back and writes the new checked state into the matching
 * EmployeeDetail. GetSelectedEmployeeIds then collects the checked ids. Because the state lives in
 * the list and not in the views, ticks survive row recycling.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Logic;
using Java.Lang;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
	class TeamEmployeeDetailAdapter : BaseAdapter
	{
		class ViewHolder : Object
		{
			public TextView TxtEmployeeName;
			public CheckBox ChkBxLogout;
		}

		class EmployeeDetail
		{
			/// <summary>
			/// This flag holds the checkbox state: GetView copies it into the view, and the handler
			/// copies changes in the view back into it.
			/// </summary>
			public bool IsChecked;
			public readonly string EmployeeName;
			public readonly long EmployeeId;


			public EmployeeDetail(string name, long id)
			{
				EmployeeName = name;
				EmployeeId = id;
				IsChecked = false;
			}
		}

		readonly Activity Activity;
		readonly JavaList<EmployeeDetail> Objects;


		public TeamEmployeeDetailAdapter(Activity activity, JavaDictionary<long, string> objects)
		{
			Activity = activity;
			Objects  = new JavaList<EmployeeDetail>();

			foreach (var pair in objects)
			{
				var employeeDetail = new EmployeeDetail(pair.Value, pair.Key);
				Objects.Add(employeeDetail);
			}
		}
		/// <summary>
		/// Returns ids in list order, or an empty list when nothing is checked.
		/// </summary>
		public JavaList<long> GetSelectedEmployeeIds()
		{
			var selectedIds = new JavaList<long>();
			foreach (var employeeDetail in Objects)
				if (employeeDetail.IsChecked)
					selectedIds.Add(employeeDetail.EmployeeId);

			return selectedIds;
		}

        public override Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            return Objects[position].EmployeeId;
        }

        public override int Count => Objects.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (LinearLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.team_employee_list_item, parent, false));

            ViewHolder holder;
            if (convertView == null)
            {
                holder = new ViewHolder()
                {
                    ChkBxLogout = view.FindViewById<CheckBox>(Resource.Id.chbxEmpoyeeLogout),
                    TxtEmployeeName = view.FindViewById<TextView>(Resource.Id.txtEmployeeName),
                };
                view.Tag = holder;
            }
            else
                holder = (ViewHolder)view.Tag;

            var textStyle = Resource.Style.listTextStyle;

            var employeeDetail = Objects[position];            
            if (employeeDetail == null)
                return null;

            holder.TxtEmployeeName.Text = employeeDetail.EmployeeName;
            // The handler uses this id to find the employee. Tag holds a Java object, so the
            // handler turns it back into a number with ToString and TryParse.
            holder.ChkBxLogout.Tag = employeeDetail.EmployeeId;

            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.TxtEmployeeName, textStyle);
            AndroidX.Core.Widget.TextViewCompat.SetTextAppearance(holder.ChkBxLogout, textStyle);

            var screenWidth = CommonLogic.GetDisplayWidth(Activity);

            holder.TxtEmployeeName.SetWidth((int)(screenWidth * 0.5));
            holder.ChkBxLogout.SetWidth((int)(screenWidth * 0.25));

            holder.TxtEmployeeName.Visibility = ViewStates.Visible;
            holder.ChkBxLogout.Visibility = ViewStates.Visible;

            // Removing the handler before adding it keeps a recycled checkbox from having it
            // attached more than once.
            holder.ChkBxLogout.CheckedChange -= ChkBxLogout_CheckedChange;
            holder.ChkBxLogout.CheckedChange += ChkBxLogout_CheckedChange;
            // If this changes the state, the handler fires, but it only writes the same value back
            // to this row's employee, because the Tag was updated above first.
            holder.ChkBxLogout.Checked = employeeDetail.IsChecked;

	        return view;
        }

		private EmployeeDetail GetEmployeeByEmployeeId(long id)
        {
	        // Returns null when no entry has the given id.
	        return Objects.FirstOrDefault(e => e.EmployeeId == id);
		}

		void ChkBxLogout_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// The exact type comparison means that only a plain CheckBox sender is handled, not a
			// subclass.
			if (sender.GetType() == typeof(CheckBox))
			{
				var checkBox = (CheckBox)sender;
				long employeeId;
				if (checkBox.Tag != null && Int64.TryParse(checkBox.Tag.ToString(), out employeeId))
					GetEmployeeByEmployeeId(employeeId).IsChecked = e.IsChecked;
			}
		}
	}
}
