/*
 * Finds and keeps the widgets of a timesheet detail row: colour strip, site, expected, actual and
 * duration texts, a footer layout with a duration header and total, and a total-kms button. Build
 * must run before any field is read or RemoveAllEvents is called, since every field stays null
 * until then.
 */
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Controls.AlleriaControls;
using zalbeRex.Interfaces.Controls;

namespace PellaTra.ViewHolders
{
    public class TimesheetDetailViewHolder : GenericHolder
    {
        public LinearLayout LnlColour;
        public TextView TxtSite;
        public TextView TxtExpected;
        public TextView TxtActual;
        public TextView TxtDuration;
        public RelativeLayout RtvLytFooter;
        public TextView TxtDurationHeader;
        public TextView TxtDurationTotal;
        public IControlAlleriaButton BtnTotalKms;

        public override void Build(View view)
        {
            LnlColour = view.FindViewById<LinearLayout>(Resource.Id.row_timesheet_detail_color);
            TxtSite = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_site);
            TxtExpected = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_expected);
            TxtActual = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_actual);
            TxtDuration = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_duration);
            RtvLytFooter = view.FindViewById<RelativeLayout>(Resource.Id.rtvLytFooter);
            TxtDurationHeader = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_duration_header);
            // Sizes are set in dip, the header at 15 and the total at 13, so they override the
            // layout each time a row is built.
            TxtDurationHeader.SetTextSize(ComplexUnitType.Dip, 15);
            TxtDurationTotal = view.FindViewById<TextView>(Resource.Id.row_timesheet_detail_duration_total);
            TxtDurationTotal.SetTextSize(ComplexUnitType.Dip, 13);
            // Looked up as the concrete AlleriaButton but kept through IControlAlleriaButton,
            // which provides RemoveAllClickedEvents.
            BtnTotalKms = view.FindViewById<AlleriaButton>(Resource.Id.btnTotalKms);
        }

        /// <summary>
        /// Clears every click handler on the total-kms button, so a reused row does not keep
        /// handlers attached for an earlier row.
        /// </summary>
        public void RemoveAllEvents()
        {
            BtnTotalKms.RemoveAllClickedEvents();
        }
    }
}
