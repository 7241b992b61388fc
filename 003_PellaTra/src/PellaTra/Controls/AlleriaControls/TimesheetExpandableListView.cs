/*
 * An expandable list that shows timesheet rows grouped by login day. Build groups SourceData by
 * LoginDateTime.Date in date order, stores the groups in Days, sets a new adapter and expands
 * every group. The nested adapter reads Days and the owner's formatters on every call. Durations
 * count only closed rows that were not auto-logged-out. The last row of each day carries a footer
 * with the day total and a summary button that passes that day's rows to ShowSummaryTotals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using PellaTra.Extensions;
using PellaTra.ViewHolders;
using zalbeRex.Delegates;
using zalbeRex.Interfaces.Timesheet;
using zalbeRex.Objects;

namespace PellaTra.Controls.AlleriaControls
{
    public class TimesheetExpandableListView : AlleriaExpandableListView<TimesheetDto>, ITimesheetExpandable
    {
        /// <summary>
        /// These defaults apply until the Set methods replace them. With hh\:mm only the hours and
        /// minutes parts are shown, so whole days of a TimeSpan do not appear; for example, 25
        /// hours prints 01:00.
        /// </summary>
        private SharedDelegates.DateFormatHandler FormatHeader = date => date.ToString("ddd dd MMM");
        private SharedDelegates.TimespanFormatHandler FormatDuration = time => time.ToString(@"hh\:mm");
        private Action<IList<TimesheetDto>, string> ShowSummaryTotals;
        /// <summary>
        /// Days is rebuilt on each Build. The adapter indexes into it by group position.
        /// </summary>
        private List<IGrouping<DateTime, TimesheetDto>> Days = new List<IGrouping<DateTime, TimesheetDto>>();

        public TimesheetExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Activity = context as Activity;
        }

        private static TimeSpan GetDuration(TimesheetDto timesheet)
        {
            // Open rows and auto-logged-out rows count as zero. For example, a login at 08:00 and
            // a logout at 16:30 give 08:30.
            return timesheet.LogoutDateTime.HasValue && !timesheet.IsAutoLoggedOut ? timesheet.LogoutDateTime.Value - timesheet.LoginDateTime : TimeSpan.Zero;
        }

        private static TimeSpan GetDuration(IEnumerable<TimesheetDto> timesheets)
        {
            return timesheets.Aggregate(TimeSpan.Zero, (total, t) => total + GetDuration(t));
        }

        public string GetTotalDuration()
        {
            // This totals all source rows, not one day, and a null source gives zero.
            return FormatDuration(GetDuration(SourceData ?? new List<TimesheetDto>()));
        }

        public ITimesheetExpandable SetFormatHeader(SharedDelegates.DateFormatHandler formatHeader)
        {
            FormatHeader = formatHeader;
            return this;
        }

        public ITimesheetExpandable SetFormatDuration(SharedDelegates.TimespanFormatHandler formatDuration)
        {
            FormatDuration = formatDuration;
            return this;
        }

        public ITimesheetExpandable SetShowSummaryTotals(Action<IList<TimesheetDto>, string> showSummaryTotals)
        {
            ShowSummaryTotals = showSummaryTotals;
            return this;
        }

        public override void Build()
        {
            // Days are sorted oldest first. A shift that crosses midnight falls under the day it
            // started.
            Days = (SourceData ?? new List<TimesheetDto>()).GroupBy(t => t.LoginDateTime.Date).OrderBy(g => g.Key).ToList();
            SetAdapter(new TimesheetListAdapter(this));

            for (int i = 0; i < Days.Count; i++)
            {
                // Every group starts expanded, so all rows show without tapping.
                Expand(i);
            }
        }

        public override void Expand(string name)
        {
            // A day is matched by its formatted header text, so it is found only if FormatHeader
            // gives the same string as when the header was drawn. If two days format the same, the
            // first one wins.
            int index = Days.FindIndex(d => FormatHeader(d.Key) == name);

            if (index >= 0)
            {
                Expand(index);
            }
        }

        private class TimesheetListAdapter : BaseExpandableListAdapter
        {
            private readonly TimesheetExpandableListView Owner;

            public TimesheetListAdapter(TimesheetExpandableListView list)
            {
                Owner = list;
            }

            public override int GroupCount => Owner.Days.Count;

            /// <summary>
            /// Ids are positions, which shift whenever Days is rebuilt.
            /// </summary>
            public override bool HasStableIds => false;

            public override int GetChildrenCount(int groupPosition)
            {
                return Owner.Days[groupPosition].Count();
            }

            public override Java.Lang.Object GetGroup(int groupPosition)
            {
                return new Java.Lang.String(Owner.FormatHeader(Owner.Days[groupPosition].Key));
            }

            public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
            {
                return null;
            }

            public override long GetGroupId(int groupPosition)
            {
                return groupPosition;
            }

            public override long GetChildId(int groupPosition, int childPosition)
            {
                return childPosition;
            }

            public override bool IsChildSelectable(int groupPosition, int childPosition)
            {
                return false;
            }

            public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
            {
                // convertView may be a recycled header from another group, so the text is set on
                // every call.
                var view = convertView ?? Owner.Activity.LayoutInflater.Inflate(Resource.Layout.timesheet_group_header, parent, false);

                var holder = view.GetHolder<GroupHeaderViewHolder>(convertView != null);
                holder.Text.Text = Owner.FormatHeader(Owner.Days[groupPosition].Key);

                return view;
            }

            public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
            {
                var view = convertView ?? Owner.Activity.LayoutInflater.Inflate(Resource.Layout.timesheet_detail_row, parent, false);

                var holder = view.GetHolder<TimesheetDetailViewHolder>(convertView != null);
                // The group is copied to a list on each call so childPosition can index it. The
                // summary handler below captures this same list.
                var day = Owner.Days[groupPosition].ToList();
                var timesheet = day[childPosition];

                // Bar colour: a row with no logout yet uses calendar_divider, an auto-logged-out
                // row uses list_expired, and any other row uses list_completed.
                holder.LnlColour.SetBackgroundResource(!timesheet.LogoutDateTime.HasValue ? Resource.Color.calendar_divider : timesheet.IsAutoLoggedOut ? Resource.Color.list_expired : Resource.Color.list_completed);
                // With a reference number the text reads "(ref) name"; without one it is just the
                // name.
                holder.TxtSite.Text = string.IsNullOrEmpty(timesheet.LoginSiteRef) ? timesheet.LoginSite : $"({timesheet.LoginSiteRef}) {timesheet.LoginSite}";
                holder.TxtExpected.Text = timesheet.IsSchedule ? timesheet.GetExpectedTime() : string.Empty;
                holder.TxtExpected.Visibility = timesheet.IsSchedule ? ViewStates.Visible : ViewStates.Gone;
                holder.TxtActual.Text = timesheet.GetActualTime();
                holder.TxtDuration.Text = Owner.FormatDuration(GetDuration(timesheet));

                holder.RemoveAllEvents();
                // Only the last row of a day shows the footer. Setting the visibility on every
                // call resets recycled rows.
                holder.RtvLytFooter.Visibility = isLastChild ? ViewStates.Visible : ViewStates.Gone;

                if (isLastChild)
                {
                    var header = Owner.FormatHeader(Owner.Days[groupPosition].Key);
                    holder.TxtDurationHeader.Text = Owner.Context.GetText(Resource.String.timesheet_total);
                    holder.TxtDurationTotal.Text = Owner.FormatDuration(GetDuration(day));
                    holder.BtnTotalKms.SetText(Owner.Context.GetText(Resource.String.timesheet_summary));
                    // The handler captures this day's rows and formatted header. Nothing happens
                    // if no summary action was set.
                    holder.BtnTotalKms.Clicked += (sender, e) => Owner.ShowSummaryTotals?.Invoke(day, header);
                }

                return view;
            }
        }
    }
}
