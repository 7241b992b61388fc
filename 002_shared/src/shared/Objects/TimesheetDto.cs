/*
 * Holds one timesheet entry with its actual and scheduled times, and formats both as display text.
 */
using System;
using System.Collections.Generic;

namespace zalbeRex.Objects
{
  public class TimesheetDto
  {
    public DateTime LoginDateTime { get; set; }
    public string LoginSite { get; set; } = string.Empty;
    public string LoginSiteRef { get; set; } = string.Empty;
    public DateTime? LogoutDateTime { get; set; }
    public bool IsSchedule { get; set; }
    public bool IsAutoLoggedOut { get; set; }
    public IList<ExtraDataDto> ExtraDatas { get; set; } = new List<ExtraDataDto>();

    public DateTime ScheduleLogin { get; set; }
    public DateTime ScheduleLogout { get; set; }

    public string GetActualTime()
    {
      string text = "Actual: " + LoginDateTime.ToString("HH:mm");
      // The logout part is added only when a logout is recorded and was not automatic, e.g.
      // "Actual: 09:00 - 17:30" versus "Actual: 09:00".
      text += LogoutDateTime.HasValue && !IsAutoLoggedOut ? $" - {LogoutDateTime.Value:HH:mm}" : "";
      return text;
    }

    public string GetExpectedTime()
    {
      string text = "Expected: " + ScheduleLogin.ToString("HH:mm");
      // Both schedule times are always shown; an unset value prints as 00:00.
      text += $" - {ScheduleLogout:HH:mm}";
      return text;
    }
  }
}
