/*
 * Gathers shared enums and constants: layout and text options for controls, image button kinds,
 * extra-data types tagged with ExtraData metadata, and settings keys and limits for audits,
 * surveys, photos, timesheets and auto-logout. AuditHelper splits stored responses on
 * AUDIT_DELIMITER, and AutoLogoutHelper falls back to MAX_LOGOUT_TIME and prints its limit in the
 * AUTO_LOGOUT_TIME_FORMAT pattern.
 */
using zalbeRex.Attributes;

namespace zalbeRex
{
  public class Constants
  {
    public enum LayoutOrientation
    {
      Horizontal,
      Vertical
    }

    public enum TextApperance
    {
      LargeText
    }

    public enum TextStyle
    {
      Normal,
      Bold,
      Italic,
      BoldItalic
    }

    public enum ImageButtonType
    {
      None,
      Back,
      Next
    }

    public enum Gravity
    {
      Left,
      Top,
      Right,
      Bottom,
      Center
    }

    /// <summary>
    /// Every member carries an ExtraData attribute whose Description and Prompts can be read by
    /// reflection; None keeps the attribute defaults.
    /// </summary>
    public enum SupportedExtraData
    {
      [ExtraData()]
      None,

      [ExtraData(Description = "TRAVEL KM", Prompts = new[] { "\\P\\8001", "\\P\\0043" })]
      TravelKms,

      [ExtraData(Description = "KILOMETRES TRAVELLED", Prompts = new[] { "\\P\\8001" })]
      KilometresTravelled,

      [ExtraData(Description = "CALCULATED KM", Prompts = new[] { "MAPPING" })]
      CalculatedKms,

      [ExtraData(Description = "IN-SERVICE KM", Prompts = new[] { "\\P\\8001" })]
      InServiceKms
    }

    public const char AUDIT_DELIMITER                 = '|';
    public const int AUDIT_TEXT_LIMIT                 = 50; // 50 screen text limit
    public const string SURVEY_MULTI_SELECT_JOIN_DELIMITER = "~";
    public const int SURVEY_TEXT_LIMIT                = 255;// max text limit   
    public const int MAX_PHOTO_LARGEST_SIDE           = 1280;
    public const string KEY_ENABLE_FEATURE_TIMESHEETS = "EnableFeatureTimesheets";
    public const string KEY_ENABLE_FEATURE_TIMESHEETS_ACTUAL_DURATIONS   = "EnableTimesheetsActual";
    public const string KEY_ENABLE_FEATURE_TIMESHEETS_PLANNED_DURATIONS  = "EnableTimesheetsPlanned";
    public const string TIMESHEET_LOGIN_CODE          = " (LI)";
    public const string TIMESHEET_LOGOUT_CODE         = " (LO)";
    public const string KEY_DISABLE_UNPLANNED_SCHEDULE = "DisableUnplannedSchedule";
    public const string COMPANY_SETTINGS_START_DAY_OF_WEEK = "StartDayOfWeek";
    public const int MAX_MINUTE_TRANSACTION = 5;
    /// <summary>
    /// AutoLogoutHelper.Validate uses this when it is given zero hours.
    /// </summary>
    public const int MAX_LOGOUT_TIME = 14; //hours
    /// <summary>
    /// hh and tt give a 12-hour clock with the culture's AM/PM designator, so 14:05 prints as
    /// 02:05:00 followed by the afternoon designator.
    /// </summary>
    public const string AUTO_LOGOUT_TIME_FORMAT = "dd-MM-yyyy hh:mm:ss tt";
  }
}
