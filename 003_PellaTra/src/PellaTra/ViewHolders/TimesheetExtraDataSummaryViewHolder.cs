/*
 * Finds and keeps the header and value TextViews of a timesheet extra-data row. It uses the
 * GenericHolder Build pattern, so both fields stay null until Build is called.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace PellaTra.ViewHolders
{
    public class TimesheetExtraDataSummaryViewHolder : GenericHolder
    {
        public TextView TxtHeader;
        public TextView TxtValue;

        public override void Build(View view)
        {
            TxtHeader = view.FindViewById<TextView>(Resource.Id.extra_data_header);
            TxtValue = view.FindViewById<TextView>(Resource.Id.extra_data_value);
        }
    }
}
