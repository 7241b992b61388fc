/*
 * Pages a timesheet view one week at a time. Callers supply the entries through SetSource and a
 * week start through SetDate. WeeklySource then filters the entries to the seven days starting at
 * CurrentDate. Back and Next move CurrentDate by a week, within limits counted from the start of
 * the present week. After each move they toggle the native navigation buttons and ask the native
 * side to rebind.
 */
using System;
using System.Linq;
using zalbeRex.Helpers;
using zalbeRex.Interfaces;
using zalbeRex.Interfaces.Controllers;
using zalbeRex.Interfaces.Timesheet;
using zalbeRex.Objects;

namespace zalbeRex.Controller
{
  public class TimesheetController : ITimesheetController
  {
    public int MaxNext { get; }
    /// <summary>
    /// Without an initializer MaxNext is 0, so Next cannot go past the present week, while Back may
    /// reach one week earlier.
    /// </summary>
    public int MaxPrevious { get; } = 1;
    /// <summary>
    /// Read from company settings once per instance; Monday is the fallback.
    /// </summary>
    public DayOfWeek StartDayOfWeek { get; } = (DayOfWeek) AppShared.Container.Resolve<ICompanySetting>().GetCompanySetting(Constants.COMPANY_SETTINGS_START_DAY_OF_WEEK, (int) DayOfWeek.Monday);
    public DateTime CurrentDate { get; private set; }

    public IQueryable<TimesheetDto> Source { get; private set; }
    /// <summary>
    /// Source must be set before this is read. The lower bound is inclusive and the upper bound
    /// exclusive, so each entry falls in exactly one week.
    /// </summary>
    public IQueryable<TimesheetDto> WeeklySource => Source.Where(t => t.LoginDateTime >= CurrentDate && t.LoginDateTime < CurrentDate.AddDays(7)).OrderBy(t => t.LoginDateTime);

    public ITimesheetNativeController NativeController { get; }

    public TimesheetController(ITimesheetNativeController controller)
    {
      if (controller == null) throw new ArgumentNullException(nameof(controller));

      NativeController = controller;
    }

    public void SetSource(IQueryable<TimesheetDto> source)
    {
      if (source == null) throw new ArgumentNullException(nameof(source));

      Source = source;
    }

    public string GetHeaderText()
    {
      // Spans seven days inclusive, e.g. a Monday start ends on the following Sunday.
      return Common.ToOrdinalDay(CurrentDate) + " - " + Common.ToOrdinalDay(CurrentDate.AddDays(6));
    }

    public string FormatHeader(DateTime dt)
    {
      return $"{dt.DayOfWeek} {Common.ToOrdinalDay(dt)}";
    }

    public string FormatDuration(TimeSpan ts)
    {
      // Whole hours may exceed 24, e.g. 1 day 2h30m gives "(26h30m)".
      return $"({Math.Floor(ts.TotalHours)}h{ts.Minutes}m)";
    }

    public void Back()
    {
      // From the present week, the step back lands exactly on the limit and is allowed; one week
      // further back falls below it and is refused.
      if (CurrentDate.AddDays(-7) < Common.StartOfWeek(DateTime.Now.Date, StartDayOfWeek).AddDays(-(MaxPrevious * 7))) 
      {
        NativeController.EnableBackButton(false);
        return;
      }

      NativeController.EnableBackButton(false);
      NativeController.EnableNextButton(true);
      SetDate(CurrentDate.AddDays(-7));
      NativeController.Bind();
    }

    public void Next()
    {
      // With MaxNext at 0, stepping forward from the present week exceeds the limit, so only
      // earlier weeks can advance.
      if (CurrentDate.AddDays(7) > Common.StartOfWeek(DateTime.Now.Date, StartDayOfWeek).AddDays(MaxNext * 7)) 
      {
        NativeController.EnableNextButton(false);
        return;
      }

      NativeController.EnableNextButton(false);
      NativeController.EnableBackButton(true);
      SetDate(CurrentDate.AddDays(7));
      NativeController.Bind();
    }

    public void SetDate(DateTime dt)
    {
      CurrentDate = dt;
    }
  }
}
