/*
 * Holds a timesheet summary row's selection radio button, colour layout, site text and start text.
 */
using Android.Widget;

namespace PellaTra.ViewHolders
{
    public class TimesheetSummaryViewHolder : Java.Lang.Object
    {
        public RadioButton RbSelected;
        public LinearLayout LnlColor;
        public TextView TxtSite;
        public TextView TxtStart;
    }
}
