/*
 * Lets the logged-in employee move to another of today's uncompleted schedules by closing the
 * current shift and opening a new one. The list shows the schedules, and tapping a row stores it
 * as SelectedSchedule and reveals the login button. BtnLogin_Click then writes two time records in
 * order. The first is a time-out against the current login site, stamped one second early. The
 * second is a time-in against the chosen schedule's site. The schedule is then linked to the new
 * time-in record. Both records are built from AlleriaApplication.ScanData, which is refreshed and
 * refilled before each one, and both use BestLocation from the LocationActivity base.
 */
using System;

using Android.App;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using PellaTra.Db;
using PellaTra.Helpers;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.ViewHolders;

namespace PellaTra.Activities
{
    [Activity]
    public class RetaskActivity : LocationActivity
    {
        /// <summary>
        /// Set only in LstSummary_ItemClick, which is also where BtnLogin is made visible;
        /// BtnLogin_Click and SetTimeItemValues read it without a null check.
        /// </summary>
        private Schedule SelectedSchedule;

        private Button BtnCancel, BtnLogin;
        private ListView LstSummary;

        public RetaskActivity() : base(isSingleShot: false) { }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.RetaskView);

                BtnCancel = FindViewById<Button>(Resource.Id.BtnCancel);
                BtnCancel.Click += BtnCancel_Click;

                BtnLogin = FindViewById<Button>(Resource.Id.BtnLogin);
                BtnLogin.Click += BtnLogin_Click;

                LstSummary = FindViewById<ListView>(Resource.Id.LstSummary);
                LstSummary.ItemClick += LstSummary_ItemClick;

                // Called after the click handlers are attached, so the list is bound to an adapter
                // before any row can be tapped.
                DrawSummaryList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "RetaskActivity.OnCreate", ex);
                throw;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Tells the calling activity that no retask happened; no time records have been
            // written on this path.
            SetResult(Result.Canceled);
            Finish();
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // Disabled at once so a repeated tap cannot start a second pair of time-out and
                // time-in records while this one is being saved.
                RunOnUiThread(() => { BtnLogin.Enabled = false; });

                // A single timestamp is captured so the time-out and time-in are derived from the
                // same moment.
                DateTime scanDateTime = DateTime.Now;

                // Time-out
                AlleriaApplication.RefreshScanData();
                // The time-out belongs to the site of the current login, not to the newly selected
                // schedule.
                AlleriaApplication.ScanData.SiteIdentifier = AlleriaApplication.LoginData.SiteUniqueId.ToString();
                AlleriaApplication.ScanData.IsKnownSite = true;
                AlleriaApplication.ScanData.StoreLocationData(BestLocation);
                // The time-out is stamped one second before the time-in. For example, a tap at
                // 10:15:30 gives an out of 10:15:29 and an in of 10:15:30, so the two records
                // never share a time.
                AlleriaApplication.ScanData.ScanDateTime = scanDateTime.AddSeconds(-1);

                // The employee's open time from the database is handed to the TimeItem, which
                // SetTimeItemValues then fills with log-out values to close it.
                Time dbOpenTime = DbLogic.GetOpenTime(AlleriaApplication.Employee.EmployeeId);
                TimeItem timeOutItem = new TimeItem(this, null, dbOpenTime);
                SetTimeItemValues(timeOutItem, false);
                // Must be saved before RefreshScanData is called again, because SetTimeItemValues
                // copies the location from ScanData at the moment it runs.
                DbLogic.SaveTime(timeOutItem.TimeRecord);

                // Time-in
                AlleriaApplication.RefreshScanData();
                // The second record uses the site of the schedule picked in the list.
                AlleriaApplication.ScanData.SiteIdentifier = SelectedSchedule.SiteUniqueId.ToString();
                AlleriaApplication.ScanData.IsKnownSite = true;
                AlleriaApplication.ScanData.StoreLocationData(BestLocation);
                AlleriaApplication.ScanData.ScanDateTime = scanDateTime;

                // No existing time is passed, so this builds a fresh record that SetTimeItemValues
                // fills as a login.
                TimeItem timeInItem = new TimeItem(this, null, null);
                SetTimeItemValues(timeInItem, true);
                DbLogic.SaveTime(timeInItem.TimeRecord);

                // Update the schedule in the db
                Schedule dbSchedule = DbLogic.GetSchedule(SelectedSchedule.ScheduleId);
                // The schedule is reloaded from the database before editing. If it is no longer
                // there, the link is skipped but both time records stay saved.
                if (dbSchedule != null)
                {
                    // The TimeId is read after SaveTime, linking the schedule to the new time-in.
                    // Clearing IsInSync marks the schedule as changed since the last sync.
                    dbSchedule.MatchedTimeId = timeInItem.TimeRecord.TimeId;
                    dbSchedule.IsInSync = false;
                    DbLogic.UpdateSchedule(dbSchedule);
                }

                // The result is only reached after both records and the schedule update succeed;
                // an exception is logged and rethrown instead.
                SetResult(Result.Ok);
                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "RetaskActivity.BtnLogin_Click", ex);
                throw;
            }
        }

        /// <summary>
        /// Fills a TimeItem as a login or a logout from the current ScanData and appends the "I" or
        /// "O" work code. It then decides the trip action, writes it to InTripAction or
        /// OutTripAction, and updates the employee's trip flag. Callers must populate ScanData
        /// first.
        /// </summary>
        private void SetTimeItemValues(TimeItem timeItem, bool isLogin)
        {
            if (isLogin)
            {
                timeItem.SetLogInValues();
                // Login also ties the record to SelectedSchedule, so SelectedSchedule must be set
                // before this call.
                timeItem.TimeRecord.InLocation = AlleriaApplication.ScanData.LatLong;
                timeItem.TimeRecord.MatchedScheduleId = SelectedSchedule.ScheduleId;
                
                // Add rov/tm code but AFTER 'else' and 'skip' codes have been set. 
                timeItem.TimeRecord.WorkCodes += "I";
            }
            else
            {
                timeItem.SetLogOutValues();
                timeItem.TimeRecord.OutLocation = AlleriaApplication.ScanData.LatLong;

                // Add rov/tm code but AFTER 'else' and 'skip' codes have been set. 
                timeItem.TimeRecord.WorkCodes += "O";
            }

            // SetTrip is given the employee's current trip state. It runs before IsTripRequired
            // and SelectedTripAction are read below.
            if (SharedLogic.IsTripEnabled())
            {
                // Start or Stop Trip
                timeItem.SetTrip(AlleriaApplication.Employee.IsTripActive);
            }

            // ISSUE 112 - 11-Feb-2016 Start. 
            TripActionEnum tripAction = TripActionEnum.Ignore;
            // tripAction stays Ignore unless a trip is required or the auto-start rule below
            // applies.
            if (timeItem.IsTripRequired)
            {
                // Unless this is the first login with auto-start enabled, the action chosen on the
                // TimeItem is written to the In or Out field according to ActionType.
                if (!SharedLogic.AutoStartTrip() || !AlleriaApplication.LoginData.IsFirstLogin) // #411 
                {
                    // SetLogInValues will not have ActionType, so SetTrip will reset SelectedTripAction to default if trip type == user selected
                    tripAction = timeItem.SelectedTripAction; 
                    if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                    {
                        timeItem.TimeRecord.InTripAction = (short)tripAction;
                    }
                    else
                    {
                        timeItem.TimeRecord.OutTripAction = (short)tripAction;
                    }
                }
            }

            // Auto-Start Trip must be logged on first login. 
            if (SharedLogic.AutoStartTrip() && AlleriaApplication.LoginData.IsFirstLogin)
            {
                // Only the login item is overridden. On a first login with auto-start,
                // InTripAction becomes Start and "L" is appended, so WorkCodes "I" becomes "IL";
                // the time-out item is left as set above.
                if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                {
                    tripAction = TripActionEnum.Start;
                    timeItem.TimeRecord.InTripAction = (short)tripAction; // Override. 
                    timeItem.TimeRecord.WorkCodes = string.IsNullOrEmpty(timeItem.TimeRecord.WorkCodes) ? "L" : timeItem.TimeRecord.WorkCodes + "L";
                }
            }
            // ISSUE 112 - 11-Feb-2016 End. 

            if (tripAction != TripActionEnum.Ignore)
            {
                // The employee's trip flag becomes true for Start and false for any other action
                // except Ignore, which leaves it untouched.
                DbLogic.SetEmployeeTrip(AlleriaApplication.Employee, tripAction == TripActionEnum.Start);
            }

            // Every record built here is marked as not yet synced, whichever branch was taken.
            timeItem.TimeRecord.IsInSync = false;
        }

        private void DrawSummaryList()
        {
            try
            {
                // Only today's uncompleted schedules for the logged-in employee are offered as
                // retask targets.
                JavaList<Schedule> schedules = DbLogic.GetTodayUncompletedSchedulesForEmployee(AlleriaApplication.Employee.EmployeeId);

                ScheduleSummaryAdapter scheduleSummaryAdapter = new ScheduleSummaryAdapter(this, schedules, true);
                LstSummary.Adapter = scheduleSummaryAdapter;

                GC.Collect(0);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "RetaskActivity.DrawSummaryList", ex);
                throw;
            }
        }

        private void LstSummary_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                ListView lview = (ListView)sender;
                // Each guard below returns quietly, leaving the selection and the login button
                // unchanged.
                if (lview == null)
                {
                    return;
                }

                ScheduleSummaryAdapter adapter = lview.Adapter as ScheduleSummaryAdapter;
                if (adapter == null)
                {
                    return;
                }

                // The adapter returns a Java object, which is converted back to the .NET Schedule.
                Schedule schedule = (adapter.GetItem(e.Position) as Java.Lang.Object).ToNetObject<Schedule>();
                if (schedule == null)
                {
                    return;
                }

                // GetChildAt indexes only visible rows, so the adapter position is offset by
                // FirstVisiblePosition. For example, with SelectedPosition 7 and
                // FirstVisiblePosition 5 it uses child 2. A row scrolled out of view gives null
                // and is left alone.
                RelativeLayout prevItem = adapter.SelectedPosition > -1 ? lview.GetChildAt(adapter.SelectedPosition - lview.FirstVisiblePosition) as RelativeLayout : null;
                if (prevItem != null && prevItem.Tag != null)
                {
                    ScheduleSummaryViewHolder viewHolderPrev = prevItem.Tag as ScheduleSummaryViewHolder;
                    if (viewHolderPrev != null)
                    {
                        viewHolderPrev.RbSelected.Checked = false;
                    }
                }

                // The new position is stored before the visible row is looked up, so the same
                // offset calculation finds the newly tapped row.
                adapter.SelectedPosition = e.Position;

                RelativeLayout item = adapter.SelectedPosition > -1 ? lview.GetChildAt(adapter.SelectedPosition - lview.FirstVisiblePosition) as RelativeLayout : null;
                if (item != null && item.Tag != null)
                {
                    ScheduleSummaryViewHolder viewHolder = item.Tag as ScheduleSummaryViewHolder;
                    if (viewHolder != null)
                    {
                        viewHolder.RbSelected.Checked = true;
                    }
                }

                // Stored only after the radio buttons are updated; showing BtnLogin here is what
                // allows BtnLogin_Click to run with a selection.
                this.SelectedSchedule = schedule;
                BtnLogin.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "RetaskActivity.LstSummary_ItemClick", ex);
                throw;
            }
        }

        /// <summary>
        /// Left empty; the location is read from BestLocation only when BtnLogin is tapped.
        /// </summary>
        public override void LocationChanged(Location location)
        {
        }

    }
}
