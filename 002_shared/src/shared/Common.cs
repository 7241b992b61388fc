/*
 * Formats dates and enums for display: a day with an English ordinal suffix and short month name,
 * the date a week starts on, and an enum value's ExtraData description with its name as the
 * fallback.
 */
using System;
using System.Linq;
using System.Reflection;
using zalbeRex.Attributes;

namespace zalbeRex
{
  public static class Common
  {
    public static string ToOrdinalDay(DateTime dt)
    {
      var day = dt.Day;
      // Days 11, 12 and 13 take "th" before the last digit is checked, so 11 gives "11th" while 21
      // gives "21st" and 22 gives "22nd".
      var suffix = day % 100 >= 11 && day % 100 <= 13 ? "th" : (day % 10 == 1 ? "st" : day % 10 == 2 ? "nd" : day % 10 == 3 ? "rd" : "th");
      return $"{day}{suffix} {dt:MMM}";
    }

    public static DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
    {
      // Adding 7 keeps the difference from going negative: a Sunday with a Monday start gives (7 +
      // (0 - 1)) % 7 = 6 days back.
      var diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
      return dt.AddDays(-diff).Date;
    }

    public static string GetDescription(Enum value)
    {
      var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttributes<ExtraDataAttribute>(false).FirstOrDefault();
      return attribute?.Description ?? value.ToString();
    }
  }
}
