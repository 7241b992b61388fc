/*
 * Holds the widgets of a schedule summary row: selection radio button, colour layout, site text
 * and start text.
 */
using Android.Widget;

namespace PellaTra.ViewHolders
{
    public class ScheduleSummaryViewHolder : Java.Lang.Object
    {
        public RadioButton RbSelected;
        public LinearLayout LnlColour;
        public TextView TxtSite;
        public TextView TxtStart;
    }
}
