/*
 * Builds a two-column table of label and value rows describing one scheduled visit, or a deleted
 * one, and places it in a caller-supplied FrameLayout in place of whatever the frame held.
 * DrawTable and DrawTableDeleted each look the site up through DbLogic, format the times, and
 * gather rows into a list. The rows come from CreateDetailRow, plus CreateMapButtonRow when the
 * site has coordinates. The list is then added in order to a new TableLayout. The SiteId field is
 * state shared between the two steps: each draw method sets it before building rows, and
 * CreateDetailRow reads it to decide whether the site value becomes a tappable link.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using PellaTra.Controls;
using PellaTra.Db;
using PellaTra.Logic;
using AndroidX.Core.Widget;
using System;
using PellaTra.Activities;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.OS;

namespace PellaTra
{
    /// <summary>
    /// Holds the Activity used as the context for every created view, every string lookup and every
    /// activity started from a row, so one instance can draw repeatedly into different frames.
    /// </summary>
    internal class ScheduleDetailTableBuilder
    {
        readonly Activity _Activity;
        /// <summary>
        /// Id of the site in the table drawn most recently, or -1 when the site lookup returned
        /// null; CreateDetailRow and the site link's click handler both read it.
        /// </summary>
        long SiteId;

        public ScheduleDetailTableBuilder(Activity Activity)
        {
            _Activity = Activity;
        }

        public void DrawTable(Schedule Schedule, FrameLayout FrameLayout)
        {
            // A null schedule returns at once and leaves the frame's current content on screen.
            if (Schedule == null)
            {
                return;
            }

            // Clearing first means a repeated call replaces the previous table instead of stacking
            // a second one beneath it.
            FrameLayout.RemoveAllViews();
            var myDetailsTable = new TableLayout(_Activity);
            var myItems = new JavaList<View>();
            // These three values stay as the "unknown" text when the schedule lacks a start or end
            // time.
            var myStartTime = _Activity.GetText(Resource.String.unknown);
            var myEndTime = _Activity.GetText(Resource.String.unknown);
            var myTimeDiff = _Activity.GetText(Resource.String.unknown);
            Site mySite = DbLogic.GetSite(Schedule.SiteUniqueId);
            long mySiteId = mySite == null ? -1 : mySite.SiteId;
            var mySiteName = mySite == null ? _Activity.GetText(Resource.String.unknown) : mySite.SiteName;

            if (Schedule.StartTime.HasValue)
            {
                // A time on today's date is shown as just hours and minutes, for example "14:30";
                // any other day gets a day/month prefix.
                myStartTime = Schedule.StartTime.Value.ToString(Schedule.StartTime.Value.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm" : "dd/MM HH:mm");
            }
            if (Schedule.EndTime.HasValue)
            {
                myEndTime = Schedule.EndTime.Value.ToString(Schedule.EndTime.Value.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm" : "dd/MM HH:mm");
            }
            if (Schedule.StartTime.HasValue && Schedule.EndTime.HasValue)
            {
                // Whole hours come from TotalHours truncated to int, and minutes from the Minutes
                // component, so a span of 26 hours 10 minutes gives TotalHours 26.17, shown as 26
                // hours and 10 mins.
                var myTimespan = Schedule.EndTime.Value.Subtract(Schedule.StartTime.Value);
                myTimeDiff = (int)myTimespan.TotalHours + " " + _Activity.GetText(Resource.String.hours) + " " + myTimespan.Minutes + " " + _Activity.GetText(Resource.String.mins);
            }

            // Assigned before any row is built, because CreateDetailRow checks it when it creates
            // the site row just below.
            SiteId = mySiteId;
            // This label text is what CreateDetailRow compares against to turn the value into a
            // link.
            myItems.Add(CreateDetailRow(SharedLogic.ApplySiteFlavour(Resource.String.site), mySiteName, Resource.Style.FontLargePlainBold));

            if (mySite != null)
            {
                // Further address lines use an empty key, so they read as continuations under the
                // Address label.
                myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.address), mySite.Address1, Resource.Style.FontLargePlainBold));
                if (!string.IsNullOrEmpty(mySite.Address2))
                {
                    myItems.Add(CreateDetailRow("", mySite.Address2, Resource.Style.FontLargePlainBold));
                }
                if (!string.IsNullOrEmpty(mySite.City))
                {
                    myItems.Add(CreateDetailRow("", mySite.City, Resource.Style.FontLargePlainBold));
                }
                // When State is empty, the joined text starts with the separator, which is then
                // stripped: "" plus ", 3000" becomes ", 3000", then "3000".
                var myStateAndPostcode = mySite.State + (string.IsNullOrEmpty(mySite.Postcode) ? "" : ", " + mySite.Postcode);
                if (myStateAndPostcode.StartsWith(", "))
                {
                    myStateAndPostcode = myStateAndPostcode.Replace(", ", "");
                }

                if (!string.IsNullOrEmpty(myStateAndPostcode))
                {
                    myItems.Add(CreateDetailRow("", myStateAndPostcode, Resource.Style.FontLargePlainBold));
                }

                // The map row is added only when maps are installed and both coordinates are
                // present and nonzero; a zero in either one is treated as no location.
                if (AlleriaApplication.GoogleHelper.IsGoogleMapsInstalled)
                {
                    if (mySite.Latitude != null && mySite.Latitude.Value != 0 && mySite.Longitude != null && mySite.Longitude.Value != 0)
                    {
                        myItems.Add(CreateMapButtonRow(mySite.Latitude.Value, mySite.Longitude.Value, mySite.SiteName));
                    }
                }

                if (!string.IsNullOrEmpty(mySite.ClientConditions))
                {
                    myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.clientcondition), mySite.ClientConditions, Resource.Style.FontLargePlainBold));
                }
            }

            // A row with empty key and value serves as a blank spacer between the site block and
            // the times.
            myItems.Add(CreateDetailRow("", "", Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.scheduleddate), myStartTime, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.shiftend), myEndTime, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.scheduledtime), myTimeDiff, Resource.Style.FontLargePlainBold));

            // A MatchedTimeId of 0 means no linked clock record; for a nonzero id, a null lookup
            // result adds no clock rows.
            if (Schedule.MatchedTimeId != 0)
            {
                var myTime = DbLogic.GetTime(Schedule.MatchedTimeId);

                if (myTime != null)
                {
                    // Clock-in and clock-out rows use the highlight style, which sets actual times
                    // apart from the scheduled ones above.
                    const int dataStyle = Resource.Style.FontLargeBoldHighlight;
                    // Actual times include seconds, unlike the scheduled times, and reuse the
                    // variables the scheduled rows have already consumed.
                    myStartTime = myTime.LoginDateTime.ToString(myTime.LoginDateTime.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm:ss" : "dd/MM HH:mm:ss");
                    myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.clockedin), myStartTime, dataStyle));
                    if (myTime.LogoutDateTime.HasValue)
                    {
                        myEndTime = myTime.LogoutDateTime.Value.ToString(myTime.LogoutDateTime.Value.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm:ss" : "dd/MM HH:mm:ss");
                        myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.clockedout), myEndTime, dataStyle));
                        // Duration and clock-out rows appear only when a logout exists. A span of
                        // 1 hour 5 minutes 30 seconds yields "1", "5" and "30" alongside the
                        // hours, mins and seconds resource words.
                        var myTimespan = myTime.LogoutDateTime.Value.Subtract(myTime.LoginDateTime);
                        myTimeDiff = (int)myTimespan.TotalHours + " " + _Activity.GetText(Resource.String.hours) + " " + myTimespan.Minutes + " " + _Activity.GetText(Resource.String.mins) + " " + myTimespan.Seconds + " " + _Activity.GetText(Resource.String.seconds);
                        myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.actualtime), myTimeDiff, dataStyle));
                    }
                }
            }
            // Care type and notes rows are always added, even when their values are empty.
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.caretype), Schedule.CareType, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.notes), Schedule.Notes, Resource.Style.FontLargePlainBold));

            if (!string.IsNullOrEmpty(Schedule.FundingCategory))
            {
                myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.fundingcategory), Schedule.FundingCategory, Resource.Style.FontLargePlainBold));
            }

            // Only the first task row carries the Tasks label; every later task has an empty key,
            // so the label appears once above the list. No tasks means no rows.
            var myTaskListForSchedule = DbLogic.GetScheduleTasks(Schedule.ScheduleId);
            var myTaskHeaderDone = false;

            foreach (var myScheduleTask in myTaskListForSchedule)
            {
                var myMessage = string.Empty;

                if (myTaskHeaderDone == false)
                {
                    myMessage = _Activity.GetText(Resource.String.tasks);
                    myTaskHeaderDone = true;
                }
                myItems.Add(CreateDetailRow(myMessage, myScheduleTask.Description, Resource.Style.FontLargePlainBold));
            }

            if (!string.IsNullOrEmpty(Schedule.SecondaryPeopleName))
            {
                myItems.Add(CreateDetailRow(SharedLogic.ApplyEmployeeFlavour(Resource.String.therapistname), Schedule.SecondaryPeopleName, Resource.Style.FontLargePlainBold));
            }

            // Each row is inserted at the next index, so the table keeps the list's order.
            var myRow = 0;

            foreach (var myDetailsRow in myItems)
            {
                myDetailsTable.AddView(myDetailsRow, myRow);
                myRow++;
            }

            FrameLayout.AddView(myDetailsTable);
            // Requests a generation-0 garbage collection after the view objects have been built.
            GC.Collect(0);
        }

        /// <summary>
        /// Draws a shorter table for a deleted schedule: site name, spacer, scheduled start, end
        /// and duration, and an optional secondary name. There are no address, map, clock, care
        /// type, notes or task rows.
        /// </summary>
        public void DrawTableDeleted(ScheduleDeleted ScheduleDeleted, FrameLayout FrameLayout)
        {
            if (ScheduleDeleted == null)
            {
                return;
            }

            FrameLayout.RemoveAllViews();
            var myDetailsTable = new TableLayout(_Activity);
            var myItems = new JavaList<View>();
            // One unknown string is fetched and shared by all four placeholders.
            var myUnknown = _Activity.GetText(Resource.String.unknown);
            var myStartTime = myUnknown;
            var myEndTime = myUnknown;
            var myTimeDiff = myUnknown;
            Site mySite = DbLogic.GetSite(ScheduleDeleted.SiteUniqueId);
            long mySiteId = mySite == null ? -1 : mySite.SiteId;
            var mySiteName = mySite == null ? myUnknown : mySite.SiteName;

            if (ScheduleDeleted.StartTime.HasValue)
            {
                myStartTime = ScheduleDeleted.StartTime.Value.ToString(ScheduleDeleted.StartTime.Value.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm" : "dd/MM HH:mm");
            }
            if (ScheduleDeleted.EndTime.HasValue)
            {
                myEndTime = ScheduleDeleted.EndTime.Value.ToString(ScheduleDeleted.EndTime.Value.Date == CommonLogic.Fixed(DateTime.Now).Date ? "HH:mm" : "dd/MM HH:mm");
            }
            if (ScheduleDeleted.StartTime.HasValue && ScheduleDeleted.EndTime.HasValue)
            {
                var myTimespan = ScheduleDeleted.EndTime.Value.Subtract(ScheduleDeleted.StartTime.Value);
                myTimeDiff = (int)myTimespan.TotalHours + " " + _Activity.GetText(Resource.String.hours) + " " + myTimespan.Minutes + " " + _Activity.GetText(Resource.String.mins);
            }

            // Set before the site row is built, so a known site's name becomes a link here too.
            SiteId = mySiteId;
            myItems.Add(CreateDetailRow(SharedLogic.ApplySiteFlavour(Resource.String.site), mySiteName, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow("", "", Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.scheduleddate), myStartTime, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.shiftend), myEndTime, Resource.Style.FontLargePlainBold));
            myItems.Add(CreateDetailRow(_Activity.GetText(Resource.String.scheduledtime), myTimeDiff, Resource.Style.FontLargePlainBold));

            // Reads SecondaryCarerName but shows it under the same flavoured label that DrawTable
            // uses for SecondaryPeopleName.
            if (!string.IsNullOrEmpty(ScheduleDeleted.SecondaryCarerName))
            {
                myItems.Add(CreateDetailRow(SharedLogic.ApplyEmployeeFlavour(Resource.String.therapistname), ScheduleDeleted.SecondaryCarerName, Resource.Style.FontLargePlainBold));
            }

            var myRow = 0;

            foreach (var myDetailsRow in myItems)
            {
                myDetailsTable.AddView(myDetailsRow, myRow);
                myRow++;
            }

            FrameLayout.AddView(myDetailsTable);
            GC.Collect(0);
        }

        /// <summary>
        /// Builds one row with a key cell a third of the usable width and a value cell two thirds
        /// of it. Usable width is the display width minus 10: for 1080 that is 1070, giving a key
        /// width of 356 and a value width of 712 with integer division.
        /// </summary>
        private TableRow CreateDetailRow(string Key, string Value, int TextStyle)
        {
            var myWidth = CommonLogic.GetDisplayWidth(_Activity) - 10;
            var myRow = new TableRow(_Activity);
            var myRowlp = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);
            myRowlp.Span = 2;
            myRow.LayoutParameters = myRowlp;

            var myKeyView = new TextView(_Activity);
            myKeyView.Text = Key;

            var mylp1 = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);
            myKeyView.SetWidth(myWidth / 3);
            myKeyView.LayoutParameters = mylp1;
            TextViewCompat.SetTextAppearance(myKeyView, TextStyle);
            myRow.AddView(myKeyView);

            var myValueView = new TextView(_Activity);
            myValueView.Text = Value;

            // The link is chosen by matching key text, so the row becomes clickable only while
            // SiteId is known and its key equals the flavoured site label.
            if (SiteId != -1 && Key == SharedLogic.ApplySiteFlavour(Resource.String.site))
            {
                SharedLogic.MakeTextViewHyperlink(myValueView);

                myValueView.Click += (Sender, EventArgs) =>
                    {
                        // Passes the site id as a string under "Id", with request code 0.
                        var myIntent = new Intent(_Activity, typeof (SiteInfoActivity));
                        myIntent.PutExtra("Id", SiteId.ToString());
                        _Activity.StartActivityForResult(myIntent, 0);
                    };
            }

            var mylp2 = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);
            myValueView.SetWidth((myWidth / 3) * 2);
            myValueView.LayoutParameters = mylp2;
            TextViewCompat.SetTextAppearance(myValueView, TextStyle);
            myRow.AddView(myValueView);
            return myRow;
        }

        /// <summary>
        /// Builds a row with an empty key cell of one third width, so the button lines up with the
        /// value column of the detail rows.
        /// </summary>
        private TableRow CreateMapButtonRow(double SiteLat, double SiteLng, string SiteName)
        {
            var myWidth = CommonLogic.GetDisplayWidth(_Activity) - 10;
            var myRow = new TableRow(_Activity);
            var myRowlp = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);
            myRowlp.Span = 2;
            myRow.LayoutParameters = myRowlp;

            var myKeyView = new TextView(_Activity);
            var mylp1 = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);
            myKeyView.SetWidth(myWidth / 3);
            myKeyView.LayoutParameters = mylp1;
            myRow.AddView(myKeyView);
            // Wrapping the button in a FrameLayout with wrap-content size keeps it at its natural
            // size instead of stretching across the value column.
            var myFrame = new FrameLayout(_Activity);

            var myMapButton = new HapticButton(_Activity)
            {
                Text = "View Map"
            };

            myMapButton.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            myMapButton.SetBackgroundColor(Color.Rgb(147, 152, 204));
            myMapButton.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Bold);
            myMapButton.SetTextColor(Color.White);
            myMapButton.SetBackgroundResource(Resource.Drawable.button);

            // The coordinates and name are captured by the lambda and sent as extras. The
            // NoAnimation flag is set, and the activity starts with SharedLogic.RequestMap as its
            // request code so the result can be told apart from others.
            myMapButton.Click += (Sender, EventArgs) =>
                {
                    var myIntent = new Intent(_Activity, typeof (MapActivity));
                    myIntent.PutExtra("SiteLat", SiteLat);
                    myIntent.PutExtra("SiteLng", SiteLng);
                    myIntent.PutExtra("SiteName", SiteName);
                    myIntent.AddFlags(ActivityFlags.NoAnimation);
                    _Activity.StartActivityForResult(myIntent, SharedLogic.RequestMap);
                };

            myFrame.AddView(myMapButton);

            myRow.AddView(myFrame);
            return myRow;
        }
    }
}
