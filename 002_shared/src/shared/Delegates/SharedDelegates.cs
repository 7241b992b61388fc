/*
 * Delegate types that format dates and durations as text and hand timesheet data to extra-data and
 * summary-total views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zalbeRex.Objects;

namespace zalbeRex.Delegates
{
  public class SharedDelegates
  {
    public delegate string DateFormatHandler(DateTime date);
    public delegate void ViewExtraDataHandler(IQueryable<TimesheetDto> source);
    public delegate void ShowSummaryTotalsHandler(IList<TimesheetDto> source, string group);
    public delegate string TimespanFormatHandler(TimeSpan time);
  }
}
