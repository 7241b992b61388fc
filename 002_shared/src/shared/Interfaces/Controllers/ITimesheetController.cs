/*
 * Contract for a timesheet view controller that keeps a current date and a weekly source, formats
 * headers and durations, and steps back or forward.
 */
using System;
using System.Linq;
using zalbeRex.Objects;

namespace zalbeRex.Interfaces.Controllers
{
  public interface ITimesheetController
  {
    DateTime CurrentDate { get; }
    DayOfWeek StartDayOfWeek { get; }
    IQueryable<TimesheetDto> WeeklySource { get; }

    void SetSource(IQueryable<TimesheetDto> source);
    void SetDate(DateTime dt);
    string GetHeaderText();
    string FormatHeader(DateTime dt);
    string FormatDuration(TimeSpan ts);
    void Back();
    void Next();
  }
}
