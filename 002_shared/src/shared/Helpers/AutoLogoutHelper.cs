/*
 * Checks a chosen logout time against the login time and the current time, returning false with a
 * reason in message for the first rule it breaks.
 */
using System;

namespace zalbeRex.Helpers
{
  public static class AutoLogoutHelper
  {
    public static bool Validate(DateTime date, int autoLogoutHours, DateTime loginDate, ref string message)
    {
      // Just to be sure
      if (autoLogoutHours == 0) autoLogoutHours = Constants.MAX_LOGOUT_TIME;

      if (string.IsNullOrEmpty(date.ToString(Constants.AUTO_LOGOUT_TIME_FORMAT)))
      {
        message = "Date was null";
        return false;
      }

      if (date < loginDate)
      {
        message = "Cannot Logout before the Login time";
        return false;
      }

      if (date > DateTime.Now)
      {
        message = "Cannot Logout in the future.";
        return false;
      }

      // With a login at 08:00 and 14 hours, any time after 22:00 that day fails, and exactly 22:00
      // passes.
      if (date > loginDate.AddHours(autoLogoutHours))
      {
        message = $"Cannot Logout after {loginDate.AddHours(autoLogoutHours):dd-MM-yyyy hh:mm:ss tt}!";
        return false;
      }

      return true;
    }
  }
}
