/*
 * Fills the weekly timesheet screen for the signed-in employee. BuildControls finds the views and
 * gives the list the controller's header and duration formatters. OnResume then reads the
 * employee's local Time rows and turns each one into a TimesheetDto with site, schedule and extra
 * data. It passes that set to Controller.SetSource and calls Bind. Bind reads
 * Controller.WeeklySource, rebuilds the expandable list from it and writes the actual and
 * scheduled totals, so it must run after SetSource and after BuildControls has assigned the view
 * fields.
 */
using Android.Views;
using Android.Widget;
using zalbeRex;
using zalbeRex.Objects;
using PellaTra.Controls.AlleriaControls;
using PellaTra.Db;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using static zalbeRex.Constants;

namespace PellaTra.Fragments
{
    public partial class MainTimesheetFragment
    {
        private void BuildControls(View view)
        {
            view.FindViewById<ImageButton>(Resource.Id.imgBtnTimesheetSettings).Click += ImgBtnSettings_Click;

            ImgBtnPrevious = view.FindViewById<AlleriaImageButton>(Resource.Id.imgBtnTimesheetPrevious).SetImage(ImageButtonType.Back);
            ImgBtnPrevious.Clicked += ImgBtnPrevious_Click;

            ImgBtnNext = view.FindViewById<AlleriaImageButton>(Resource.Id.imgBtnTimesheetNext).SetImage(ImageButtonType.Next);
            ImgBtnNext.Clicked += ImgBtnNext_Click;
            ImgBtnNext.SetEnabled(false);

            TxtHeader = view.FindViewById<TextView>(Resource.Id.txtTimesheetHeader);
            ViewSwitcher = view.FindViewById<ViewSwitcher>(Resource.Id.timesheetViewSwitcher);

            // The list draws day headers and durations with the controller's formatters, so the
            // list and the totals below it use one format. Its summary buttons call ShowSummary.
            ExpandableList = view.FindViewById<TimesheetExpandableListView>(Resource.Id.lstTimesheet)
                .SetFormatHeader(Controller.FormatHeader)
                .SetFormatDuration(Controller.FormatDuration)
                .SetShowSummaryTotals(ShowSummary);

            TxtTotalDuration = view.FindViewById<TextView>(Resource.Id.txtTimesheetTotalDuration);
            TxtTotalExpectedDuration = view.FindViewById<TextView>(Resource.Id.txtTimesheetTotalExpectedDuration);

            BtnShowTotal = view.FindViewById<AlleriaButton>(Resource.Id.btnTimesheetShowTotal);
            BtnShowTotal.Clicked += ShowTotals;

            TxtTotalsHeader = view.FindViewById<TextView>(Resource.Id.txtTimesheetTotalsHeader);
            LstExtraDataSummary = view.FindViewById<ListView>(Resource.Id.lstTimesheetExtraDataSummary);
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                // The source is rebuilt from the local database on every resume, so rows that were
                // synced or signed out while the fragment was paused appear when it returns.
                Controller.SetSource(GetTimesheets<TimesheetDto>());
                Bind();
            }
            catch (Exception ex)
            {
                // The exception is logged under the current employee and rethrown, so the failure
                // still reaches the caller.
                SharedLogic.LogException(AlleriaApplication.Employee, "MainTimesheetFragment.OnResume", ex);
                throw;
            }
        }

        public void Bind()
        {
            var weekly = Controller.WeeklySource.ToList();
            // Expected time is the sum of ScheduleLogout − ScheduleLogin over scheduled rows only.
            // For example, matched schedules of 09:00–17:00 and 08:00–12:00 give 12 hours, and
            // unscheduled rows add nothing.
            var expected = weekly.Where(t => t.IsSchedule).Aggregate(TimeSpan.Zero, (total, t) => total + (t.ScheduleLogout - t.ScheduleLogin));

            TxtHeader.Text = Controller.GetHeaderText();

            ExpandableList.SetSource(weekly);
            ExpandableList.Build();

            // The actual total comes from the list, which counts only closed rows that were not
            // auto-logged-out.
            TxtTotalDuration.Text = string.Format(GetText(Resource.String.timesheet_total_actual), ExpandableList.GetTotalDuration());
            TxtTotalExpectedDuration.Text = string.Format(GetText(Resource.String.timesheet_total_expected), Controller.FormatDuration(expected));
        }

        /// <summary>
        /// Returns an empty query when no employee is signed in. Otherwise each Time row of the
        /// employee becomes one T, and the TimeX rows with the same TimeId become its ExtraDatas.
        /// </summary>
        private IQueryable<T> GetTimesheets<T>() where T : TimesheetDto, new()
        {
            var timesheets = new List<T>();

            if (AlleriaApplication.Employee == null)
            {
                return timesheets.AsQueryable();
            }

            var employeeId = AlleriaApplication.Employee.EmployeeId;
            // The candidate extra-data types are every SupportedExtraData value except None.
            var extraDataTypes = ((SupportedExtraData[])Enum.GetValues(typeof(SupportedExtraData))).Where(e => e != SupportedExtraData.None).ToList();
            var times = DbLogic.GetAll<Time>().Where(t => t.EmployeeId == employeeId).ToList();
            var timeIds = times.Select(t => t.TimeId).ToList();
            // TimeX rows are loaded once for all of the employee's times and filtered per time in
            // the loop, rather than queried once per row.
            var timeXs = DbLogic.GetAll<TimeX>().Where(x => timeIds.Contains(x.TimeId)).ToList();

            foreach (var time in times)
            {
                var site = DbLogic.GetSite(time.InSiteUniqueId);
                var schedule = time.MatchedScheduleId.HasValue ? DbLogic.GetSchedule(time.MatchedScheduleId.Value) : null;

                var timesheet = new T
                {
                    LoginDateTime = time.LoginDateTime,
                    LoginSite = site?.SiteName ?? time.InSiteRef ?? string.Empty,
                    LoginSiteRef = site?.ReferenceNo ?? string.Empty,
                    LogoutDateTime = time.LogoutDateTime,
                    IsAutoLoggedOut = time.IsAutoLoggedOut,
                    IsSchedule = schedule != null,
                    ScheduleLogin = schedule?.StartTime ?? default(DateTime),
                    ScheduleLogout = schedule?.EndTime ?? default(DateTime)
                };

                foreach (var timeX in timeXs.Where(x => x.TimeId == time.TimeId))
                {
                    // DataCode is compared case-insensitively with each type's description, and
                    // the first match wins. Results equal to None are not added. A DataInOut of 1
                    // becomes true and any other value false.
                    var extraDataType = extraDataTypes.FirstOrDefault(e => string.Equals(Common.GetDescription(e), timeX.DataCode, StringComparison.OrdinalIgnoreCase));

                    if (extraDataType != SupportedExtraData.None)
                    {
                        timesheet.ExtraDatas.Add(new ExtraDataDto(extraDataType, timeX.DataCode, timeX.DataInOut == 1, timeX.DataValue));
                    }
                }

                timesheets.Add(timesheet);
            }

            return timesheets.AsQueryable();
        }
    }
}
