/*
 * Expandable timesheet list contract; callers supply header date formatting, duration formatting
 * and a summary-totals action, and GetTotalDuration returns the total as text.
 */
using System;
using System.Collections.Generic;
using zalbeRex.Delegates;
using zalbeRex.Interfaces.Controls;
using zalbeRex.Objects;

namespace zalbeRex.Interfaces.Timesheet
{
  public interface ITimesheetExpandable : IControlAlleriaExpandableList<TimesheetDto>
  {
    string GetTotalDuration();
    ITimesheetExpandable SetFormatHeader(SharedDelegates.DateFormatHandler formatHeader);
    ITimesheetExpandable SetFormatDuration(SharedDelegates.TimespanFormatHandler formatDuration);
    ITimesheetExpandable SetShowSummaryTotals(Action<IList<TimesheetDto>, string> showSummaryTotals);
  }
}
