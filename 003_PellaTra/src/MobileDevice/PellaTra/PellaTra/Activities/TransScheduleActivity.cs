/*
 * Lets the user pick a schedule for the site held in ScanData before logging in, then writes the
 * chosen ScheduleId back into ScanData. The list is only shown when RequestedAction is Login and
 * ScheduleId is still 0; otherwise the screen returns Ok at once. DrawScheduleList loads the
 * site's schedules for the employee and appends an unplanned entry. An item click moves the radio
 * tick, stores the id in SelectedScheduleId and reveals Next, which copies that id into ScanData
 * and finishes.
 */
using System;
// THIRD PARTY LIBRARY REFERENCES
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
// APPLICATION PROJECT REFERENCES
using PellaTra.Db;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.ViewHolders;


namespace PellaTra.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode  = SoftInput.AdjustPan
    )]
    public class TransScheduleActivity : BaseActivity
    {
        /// <summary>
        /// Only the item click handler writes this field. Next stays invisible until a row is
        /// clicked, so the default is never copied by Next.
        /// </summary>
        private long SelectedScheduleId = 0; // 0 indicates an unplanned session

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Any other state, such as a schedule already chosen, skips the screen without
                // loading a layout.
                if ((AlleriaApplication.ScanData.RequestedAction == SharedLogic.ActionTypeEnum.Login) && (AlleriaApplication.ScanData.ScheduleId == 0))
                {
                    // Set our view from the "Layout resource.
                    SetContentView(Resource.Layout.TransScheduleView);

                    // Grab a reference to the ListView
                    var lstSchedules = this.FindViewById<ListView>(Resource.Id.TransSchedule_LstSummary);
                    var btnNext      = this.FindViewById<Button>(Resource.Id.TransSchedule_BtnNext);
                    var btnCancel    = this.FindViewById<Button>(Resource.Id.TransSchedule_BtnCancel);

                    // Attach adapters and event handlers
                    lstSchedules.ItemClick += LstSummary_ItemClick;
                    btnNext.Click          += BtnNext_Click;
                    // Next is hidden so it can't be pressed before a selection exists.
                    btnNext.Visibility      = ViewStates.Invisible;
                    btnCancel.Click        += BtnCancel_Click;

                    // Draw list of schedules 
                    DrawScheduleList();
                }
                else
                {
                    SetResult(Result.Ok);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransScheduleActivity.OnCreate", ex);
                throw;
            }
        }


        private void BtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // This value becomes the ScheduleId that the caller, TransMismatchSiteActivity,
                // sees in ScanData after the Ok result.
                AlleriaApplication.ScanData.ScheduleId = SelectedScheduleId;
                SetResult(Result.Ok);
                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransScheduleActivity.BtnNext_Click", ex);
                throw;
            }
        }


        private void BtnCancel_Click(object sender, EventArgs e)
        {
            SetResult(Result.Canceled);
            Finish();
        }



        private void DrawScheduleList()
        {
            var          lstSchedules = this.FindViewById<ListView>(Resource.Id.TransSchedule_LstSummary);
            // The database name wins. Otherwise ScanData.SiteName is used, with an empty string
            // turned into null. For example, a null database name and a SiteName of "" give null.
            string       strSiteName  = DbLogic.GetSiteName(AlleriaApplication.ScanData.SiteUniqueId) ?? (string.IsNullOrEmpty(AlleriaApplication.ScanData.SiteName) ? null : AlleriaApplication.ScanData.SiteName);

            // Get the list of schedules for the site
            var lstSchedule = DbLogic.GetSchedulesForSite(AlleriaApplication.Employee.EmployeeId, AlleriaApplication.ScanData.SiteUniqueId);

            // Tack an unplanned schedule onto the end (unless disabled)
            if (!AlleriaApplication.DisableUnplannedSchedule)
            {
                // The unplanned entry is a new Schedule whose Notes carries the site name. It is
                // appended last, after the database rows.
                var schedule = new Schedule();
                schedule.Notes = strSiteName;
                lstSchedule.Add(schedule);
            }


            // Build adapter with data.  The following will update the value of the selected/clicked item
            var adapter = new ScheduleSummaryAdapter(this, lstSchedule, true);
            lstSchedules.Adapter = adapter;
            // This asks for a generation-0 collection only.
            System.GC.Collect(0);
        }


        private void LstSummary_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var lst = (ListView) sender;
                // Each guard returns silently, leaving the previous selection and
                // SelectedScheduleId unchanged.
                if (lst == null) return;

                var LvAdapter           = lst.Adapter as ScheduleSummaryAdapter;                                              // Reference to the internal list that backs our view of the data
                if (LvAdapter == null)  return;

                var thisSchedule        = CommonLogic.ToNetObject<Schedule>(LvAdapter.GetItem(e.Position)); // Grabbing data here as insulation against threading
                if (thisSchedule == null)  return;

                // A SelectedPosition of -1 means no row has been selected yet.
                if (LvAdapter.SelectedPosition > -1)
                {
                    // GetChildAt indexes only the visible rows, hence the subtraction. For
                    // example, selected 12 with first visible 10 gives child 2. A row scrolled off
                    // screen yields null and is skipped.
                    var prevSelectedView    = lst.GetChildAt(LvAdapter.SelectedPosition - lst.FirstVisiblePosition) as RelativeLayout;
                    if ((prevSelectedView != null) && (prevSelectedView.Tag != null))
                    {
                        var vh              = prevSelectedView.Tag as ScheduleSummaryViewHolder;
                        if (vh != null) vh.RbSelected.Checked = false;
                    }
                }

                // The position is stored before the new row is looked up, because the lookup below
                // uses it.
                LvAdapter.SelectedPosition = e.Position;

                var newSelectedView = lst.GetChildAt(LvAdapter.SelectedPosition - lst.FirstVisiblePosition) as RelativeLayout;
                if ((newSelectedView != null) && (newSelectedView.Tag != null))
                {
                    var vh = newSelectedView.Tag as ScheduleSummaryViewHolder;
                    if (vh != null) vh.RbSelected.Checked = true;
                }

                // This records the clicked item's ScheduleId; it is committed to ScanData only
                // when Next is pressed.
                this.SelectedScheduleId = thisSchedule.ScheduleId;

                var btnNext = this.FindViewById<Button>(Resource.Id.TransSchedule_BtnNext);
                btnNext.Visibility = ViewStates.Visible;

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransScheduleActivity.LstSummary_ItemClick", ex);
                throw;
            }
        }
    }
}
