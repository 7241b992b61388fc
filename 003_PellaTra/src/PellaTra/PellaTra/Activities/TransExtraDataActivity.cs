/*
 * Records a login, a logout or both for a scan, together with each record's extra data values
 * (TimeX rows). OnCreate loads the relevant time record and builds one TimeItem, or two when
 * ScanData.MismatchSiteType is non-empty. RenderDataTables then either saves at once when no item
 * needs input, or shows each item's table with OK and Cancel. SaveAndFinish validates every item,
 * then writes times, trip actions, locations, schedule links and extra data values to the database
 * before returning Ok. TimeItems and SuppDataLayouts are filled together, one table per item.
 */
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using AndroidX.Fragment.App;
using PellaTra.Logic;
using PellaTra.Db;
using Android.App;
using Resource = PellaTra.Resource;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class TransExtraDataActivity : BaseActivity
    {
        /// <summary>
        /// Intent extras: an EmployeeId extra makes OnCreate edit the record named by TimeId
        /// instead of the employee's open record.
        /// </summary>
        public const string ExtraRemoveCancel = "RemoveCancel";
        public const string ExtraEmployeeId = "EmployeeId";
        public const string ExtraTimeId = "TimeId";

        /// <summary>
        /// Parallel lists, where the table at index i belongs to the TimeItem at index i;
        /// OnToggleButtonClick relies on this order.
        /// </summary>
        private JavaList<TableLayout> SuppDataLayouts;
        private JavaList<TimeItem> TimeItems;

        /// <summary>
        /// Stays 0 unless a non-negative TimeId extra is passed.
        /// </summary>
        private int TimeId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                TimeItems = new JavaList<TimeItem>();
                SuppDataLayouts = new JavaList<TableLayout>();

                string empIdValue = Intent.GetStringExtra(ExtraEmployeeId);
                int timeIdValue = Intent.GetIntExtra(ExtraTimeId, -1);
                if (timeIdValue > -1)
                {
                    TimeId = timeIdValue;
                }

                // Null when EmployeeId is absent or not a number; the current employee's id is
                // then used.
                long? employeeId = null;
                if (long.TryParse(empIdValue, out long val))
                {
                    employeeId = val;
                }

                Time timeRecord = new Time();

                // Without an EmployeeId, the open record is loaded unless an open auto-logout
                // record exists and either there is no current employee or autologout correction
                // is disabled. In that case the record stays null, which later produces a new
                // login. With an EmployeeId, the record with TimeId is edited.
                if (empIdValue == null)
                {
                    if ((DbLogic.GetOpenAutoLogoutTime(employeeId ?? AlleriaApplication.Employee.EmployeeId) == null)
                        || (AlleriaApplication.Employee != null && !AlleriaApplication.DisableAutologoutCorrection))
                    {
                        timeRecord = DbLogic.GetOpenTime(employeeId ?? AlleriaApplication.Employee.EmployeeId);
                    }
                    else
                    {
                        timeRecord = null;
                    }
                }
                else
                {
                    timeRecord = DbLogic.GetTime(TimeId);
                }

                // A non-empty mismatch type selects the multi-item flow; otherwise one item is
                // built.
                if (!string.IsNullOrEmpty(AlleriaApplication.ScanData.MismatchSiteType))
                {
                    CreateMultipleTimeItems(timeRecord);
                }
                else
                {
                    CreateSimpleTimeItem(timeRecord);
                }

                RenderDataTables();

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransExtraDataActivity.OnCreate", ex);
                throw;
            }
        }

        private void RenderDataTables()
        {
            // When no item needs user input, the records are saved straight away and no layout is
            // set.
            if (TimeItems.All(timeItem => !timeItem.IsInputRequired))
            {
                SaveAndFinish();
                return;
            }

            // Tables are added in item order, and null entries are skipped.
            SetContentView(Resource.Layout.activity_transextradata);
            LinearLayout suppDataPanel = FindViewById<LinearLayout>(Resource.Id.supp_data_panel);
            if (SuppDataLayouts != null)
            {
                foreach (TableLayout tableLayout in SuppDataLayouts)
                {
                    if (tableLayout != null)
                    {
                        suppDataPanel.AddView(tableLayout);
                    }
                }
            }
            Button btnOk = FindViewById<Button>(Resource.Id.frame_layout_ok);
            Button btnCancel = FindViewById<Button>(Resource.Id.frame_layout_cancel);
            btnOk.Click += BtnOk_Click;
            btnCancel.Click += BtnCancel_Click;

            // The RemoveCancel extra hides Cancel, so the user can only confirm.
            bool remove_cancel = Intent.GetBooleanExtra(ExtraRemoveCancel, false);
            btnCancel.Visibility = remove_cancel ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Single-item flow: no record means a login; an open record without a logout time means a
        /// logout; a record that already has a logout time gets the auto-logout action type.
        /// </summary>
        private void CreateSimpleTimeItem(Time timeRecord)
        {
            TimeItem timeItem = new TimeItem(this, SupportFragmentManager, timeRecord);
            if (timeRecord == null) // No need to check login/logout type here as it will always be a new record
            {
                timeItem.SetLogInValues();
            }
            else if (!timeRecord.LogoutDateTime.HasValue)
            {
                timeItem.SetLogOutValues();
            }
            else
            {
                timeItem.SetAutoLogoutActionType();
            }
            bool tripEnabled = SharedLogic.IsTripEnabled();
            if (tripEnabled)
            {
                timeItem.SetTrip(AlleriaApplication.Employee.IsTripActive, OnToggleButtonClick);
            }
            timeItem.CreateExtraDataItems();
            TimeItems.Add(timeItem);
            SuppDataLayouts.Add(timeItem.CreateDataTable());
        }

        /// <summary>
        /// For the "login" type, the open record is closed as a logout at its own login site one
        /// second before the scan, for example a scan at 09:00:00 gives a logout at 08:59:59. A new
        /// login item for the scan follows. For any other type, only the existing record is closed
        /// or marked as auto-logout.
        /// </summary>
        private void CreateMultipleTimeItems(Time timeRecord)
        {
            bool tripEnabled = SharedLogic.IsTripEnabled();

            if (AlleriaApplication.ScanData.MismatchSiteType == "login")
            {
                TimeItem timeItem = new TimeItem(this, SupportFragmentManager, timeRecord)
                {
                    ActionType = SharedLogic.ActionTypeEnum.Logout
                };
                timeItem.TimeRecord.OutSiteRef = timeItem.TimeRecord.InSiteRef;
                timeItem.TimeRecord.OutSiteUniqueId = timeItem.TimeRecord.InSiteUniqueId;
                timeItem.TimeRecord.OutUnknownSiteType = timeItem.TimeRecord.InUnknownSiteType;
                timeItem.TimeRecord.OutAttributes = AlleriaApplication.ScanData.GetAttributesAsString();
                timeItem.SetManualDateTime(AlleriaApplication.ScanData.ScanDateTime.AddSeconds(-1));

                // Appends W only when it is absent, so "AB" becomes "ABW" while "AW" stays "AW"; a
                // null or empty value becomes "W".
                if (string.IsNullOrEmpty(timeItem.TimeRecord.WorkCodes) || !timeItem.TimeRecord.WorkCodes.Contains("W"))
                {
                    timeItem.TimeRecord.WorkCodes += "W";
                }
                if (tripEnabled)
                {
                    timeItem.SetTrip(AlleriaApplication.Employee.IsTripActive, OnToggleButtonClick);
                }
                timeItem.CreateExtraDataItems();
                TimeItems.Add(timeItem);
                SuppDataLayouts.Add(timeItem.CreateDataTable());

                // Second item is a new record for the login at the scanned site.
                timeItem = new TimeItem(this, SupportFragmentManager);
                timeItem.SetLogInValues();
                if (tripEnabled)
                {
                    timeItem.SetTrip(AlleriaApplication.Employee.IsTripActive, OnToggleButtonClick);
                }
                timeItem.CreateExtraDataItems();
                TimeItems.Add(timeItem);
                SuppDataLayouts.Add(timeItem.CreateDataTable());
            }
            else
            {
                TimeItem timeItem = new TimeItem(this, SupportFragmentManager, timeRecord);
                if (!timeItem.TimeRecord.LogoutDateTime.HasValue)
                {
                    timeItem.SetLogOutValues();
                }
                else
                {
                    timeItem.SetAutoLogoutActionType();
                }
                if (tripEnabled)
                {
                    timeItem.SetTrip(AlleriaApplication.Employee.IsTripActive, OnToggleButtonClick);
                }
                timeItem.CreateExtraDataItems();
                TimeItems.Add(timeItem);
                SuppDataLayouts.Add(timeItem.CreateDataTable());
            }
        }

        /// <summary>
        /// Keeps trips consistent across the two items: toggling the first item sets the second to
        /// the opposite action (Start gives End, End gives Start), and any other text applies the
        /// second item's suggested action. Toggles with one item, or on the second item, change
        /// nothing.
        /// </summary>
        private void OnToggleButtonClick(TimeItem timeItem, ToggleButton toggleButton)
        {
            if (TimeItems.Count != 2)
            {
                return;
            }

            if (TimeItems.IndexOf(timeItem) == 0)
            {
                TimeItem outTimeItem = TimeItems[1];
                switch (toggleButton.Text)
                {
                    case "Start": // in is using start, set out to end
                        outTimeItem.UpdateTrip(TripActionEnum.End);
                        break;
                    case "End": // in is set to end, set out to start
                        outTimeItem.UpdateTrip(TripActionEnum.Start);
                        break;
                    default: // Trip is set auto so suggested settings are used
                        outTimeItem.UpdateTrip(outTimeItem.PossibleTripAction);
                        break;
                }
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        /// <summary>
        /// Nothing is written unless Validate passes for every item; on failure the screen stays
        /// open with errors shown on the fields.
        /// </summary>
        private void SaveAndFinish()
        {
            // Shared across the loop, so a value set for one item remains for later items unless
            // replaced, and every item ending with a non-Ignore value updates the employee's trip
            // state.
            TripActionEnum tripAction = TripActionEnum.Ignore;

            if (!Validate())
            {
                return;
            }

            foreach (TimeItem timeItem in TimeItems)
            {
                timeItem.TimeRecord.IsInSync = false; // This will ensure we then have an async so we update background processing

                // When the item asks for a time, the manual value replaces the login or logout
                // time according to the action type.
                if (timeItem.IsTimeRequired)
                {
                    if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                    {
                        timeItem.TimeRecord.LoginDateTime = timeItem.ManualDateTime;
                    }
                    else
                    {
                        timeItem.TimeRecord.LogoutDateTime = timeItem.ManualDateTime;
                    }
                }

                if (timeItem.IsTripRequired)
                {
                    // The user's trip choice is stored only when neither auto-start on first login
                    // nor a silent auto trip applies.
                    bool isAutoStart = SharedLogic.AutoStartTrip() && AlleriaApplication.LoginData.IsFirstLogin;
                    bool isSilentTrip = SharedLogic.SilentAutoTrip();
                    if ((!isAutoStart || !AlleriaApplication.LoginData.IsFirstLogin) && (!isSilentTrip))
                    {
                        tripAction = timeItem.SelectedTripAction;
                        if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                        {
                            timeItem.TimeRecord.InTripAction = (short)tripAction;
                        }
                        else
                        {
                            timeItem.TimeRecord.OutTripAction = (short)tripAction;
                        }
                    }
                }

                // On a first login with auto-start, login items always start a trip and get work
                // code L appended, for example "W" becomes "WL".
                if (SharedLogic.AutoStartTrip() && AlleriaApplication.LoginData.IsFirstLogin)
                {
                    if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                    {
                        tripAction = TripActionEnum.Start;
                        timeItem.TimeRecord.InTripAction = (short)tripAction;
                        timeItem.TimeRecord.WorkCodes = string.IsNullOrEmpty(timeItem.TimeRecord.WorkCodes) ? "L" : timeItem.TimeRecord.WorkCodes + "L";
                    }
                }

                // Only login items carry the scanned schedule; 0 becomes a null MatchedScheduleId,
                // and a non-zero id later links the schedule back to this record.
                long scheduleId = 0;
                if (timeItem.ActionType == SharedLogic.ActionTypeEnum.Login)
                {
                    scheduleId = AlleriaApplication.ScanData.ScheduleId;
                    timeItem.TimeRecord.MatchedScheduleId = scheduleId != 0 ? scheduleId : (long?)null;
                    timeItem.TimeRecord.InLocation = AlleriaApplication.ScanData.LatLong;
                }
                else
                {
                    timeItem.TimeRecord.OutLocation = AlleriaApplication.ScanData.LatLong;
                }

                // Saved first, because the schedule link and the TimeX rows below use
                // TimeRecord.TimeId.
                DbLogic.SaveTime(timeItem.TimeRecord);

                if (scheduleId != 0)
                {
                    Schedule schedule = DbLogic.GetSchedule(scheduleId);
                    if (schedule != null)
                    {
                        schedule.MatchedTimeId = timeItem.TimeRecord.TimeId;
                        schedule.IsInSync = false;
                        DbLogic.UpdateSchedule(schedule);
                    }
                }

                foreach (ExtraDataItem extraDataItem in timeItem.ExtraDataItems)
                {
                    // DataInOut 1 marks login data and 2 logout data; an existing row for the same
                    // time, definition and direction is updated instead of being duplicated.
                    short dataInOut = (short)(timeItem.ActionType == SharedLogic.ActionTypeEnum.Login ? 1 : 2);
                    TimeX timeX = DbLogic.GetTimeX(timeItem.TimeRecord.TimeId, extraDataItem.TimeXDef.TimeXDefId, dataInOut);
                    if (timeX == null)
                    {
                        timeX = new TimeX()
                        {
                            TimeId = timeItem.TimeRecord.TimeId,
                            TimeXDefId = extraDataItem.TimeXDef.TimeXDefId,
                            DataInOut = dataInOut,
                        };
                    }
                    timeX.DataCode = extraDataItem.TimeXDef.DataLabel;
                    timeX.IsInSync = false;
                    timeX.TimeXDefListId = null;

                    switch (extraDataItem.ExtraDataControlType)
                    {
                        case ExtraDataControlTypeEnum.Text:
                            EditText editText = (EditText)extraDataItem.PrimaryView;
                            if (editText.Error != string.Empty)
                            {
                                timeX.DataValue = editText.Text.Trim();
                                // Empty text is stored as the definition's MinValue, except for
                                // empty alphanumeric NOTES, which are skipped with no row saved
                                // and no provider-code handling.
                                if (timeX.DataValue == "")
                                {
                                    if (timeX.DataCode == "NOTES" && extraDataItem.TimeXDef.DataType == (int)SharedLogic.DataTypeEnum.Alphanumeric)
                                    {
                                        continue;
                                    }
                                    timeX.DataValue = extraDataItem.TimeXDef.MinValue.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                            break;
                        case ExtraDataControlTypeEnum.Number:
                            Spinner numericSpinner = (Spinner)extraDataItem.PrimaryView;
                            timeX.DataValue = numericSpinner.SelectedItem.ToString();
                            break;
                        case ExtraDataControlTypeEnum.List:
                            Spinner spinner = (Spinner)extraDataItem.PrimaryView;
                            // A List field stores the Value of the entry found by its display
                            // text; ListWithValue stores the entry's id together with the typed
                            // text.
                            TimeXDefList timeXDefList = DbLogic.GetTimeXDefListByText(timeX.TimeXDefId, spinner.SelectedItem.ToString());
                            timeX.TimeXDefListId = null;
                            timeX.DataValue = timeXDefList.Value.ToString(CultureInfo.InvariantCulture);
                            break;
                        case ExtraDataControlTypeEnum.ListWithValue:
                            Spinner spinnerList = (Spinner)extraDataItem.PrimaryView;
                            EditText editTextValue = (EditText)extraDataItem.SecondaryView;
                            TimeXDefList timeXDefListWithValue = DbLogic.GetTimeXDefListByText(timeX.TimeXDefId, spinnerList.SelectedItem.ToString());
                            timeX.TimeXDefListId = timeXDefListWithValue.TimeXDefListId;
                            timeX.DataValue = editTextValue.Text.Trim();
                            break;
                        default:
                            break;
                    }

                    DbLogic.SaveTimeX(timeX);

                    // A PROVIDER CODE value that parses as an integer is also copied to the time
                    // record, which is saved again; "42" sets ProviderCode to 42, while "A1"
                    // leaves it unchanged.
                    if (timeX.DataCode == "PROVIDER CODE")
                    {
                        if (int.TryParse(timeX.DataValue, out int code))
                        {
                            timeItem.TimeRecord.ProviderCode = code;
                            DbLogic.SaveTime(timeItem.TimeRecord);
                        }
                    }
                }

                if (tripAction != TripActionEnum.Ignore)
                {
                    // Passes true only for Start; any other non-Ignore action passes false.
                    DbLogic.SetEmployeeTrip(AlleriaApplication.Employee, (tripAction == TripActionEnum.Start));
                }
            }

            SetResult(Result.Ok);
            Finish();
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                SaveAndFinish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransExtraDataActivity.BtnOk_Click", ex);
                throw;
            }
        }

        /// <summary>
        /// &amp;= still evaluates every check after a failure, so all invalid fields show their
        /// errors at once and manual times are checked as well.
        /// </summary>
        private bool Validate()
        {
            bool isValid = true;
            foreach (TimeItem timeItem in TimeItems)
            {
                foreach (ExtraDataItem extraDataItem in timeItem.ExtraDataItems)
                {
                    if (extraDataItem.PrimaryView is EditText primaryEditText)
                    {
                        isValid &= ValidateEditText(extraDataItem, primaryEditText);
                    }
                    if (extraDataItem.SecondaryView is EditText secondaryEditText)
                    {
                        isValid &= ValidateEditText(extraDataItem, secondaryEditText);
                    }
                }
                if (timeItem.IsTimeRequired)
                {
                    isValid &= timeItem.IsManualDateTimeValid();
                }
            }
            return isValid;
        }

        /// <summary>
        /// Checks run in this order: an existing error, then empty or alphanumeric input passes,
        /// then the type check, then a lone ".", then the range. On success the error is cleared.
        /// Example with Numeric, MinValue 0 and MaxValue 10: "3.5" fails as not whole, "12" fails
        /// the range, and "7" is valid.
        /// </summary>
        private static bool ValidateEditText(ExtraDataItem extraDataItem, EditText editText)
        {
            // Test if the editText already has an error set
            if (!string.IsNullOrWhiteSpace(editText.Error))
            {
                return false;
            }

            // There are no more validations required for empty editText as the error would have been set already and the text will be set to the min value when saved.
            // Text types do not need more validation as their input size was already restricted.
            if (string.IsNullOrEmpty(editText.Text) || extraDataItem.TimeXDef.DataType == (int)SharedLogic.DataTypeEnum.Alphanumeric)
            {
                return true;
            }

            // When parsing fails, value keeps 0, and the checks below use that.
            decimal.TryParse(editText.Text, out decimal value);

            // TimeX is forced to be numeric with the conditions below.
            if (extraDataItem.TimeXDef.DataType == (int)SharedLogic.DataTypeEnum.Decimal)
            {
                if (value <= -1)
                {
                    editText.Error = "Must be numeric          ";
                    return false;
                }
            }
            else if (extraDataItem.TimeXDef.DataType == (int)SharedLogic.DataTypeEnum.Numeric)
            {
                if (!int.TryParse(editText.Text, out int _))
                {
                    editText.Error = "Must be a whole number          ";
                    return false;
                }
            }

            // Validate that value used is not only a separator
            if (editText.Text == ".")
            {
                editText.Error = extraDataItem.TimeXDef.DataLabel + " must be numeric          ";
                return false;
            }

            // Validate min and max value of data
            if (value < extraDataItem.TimeXDef.MinValue || value > extraDataItem.TimeXDef.MaxValue)
            {
                editText.Error = "Must be between " + extraDataItem.TimeXDef.MinValue.ToString() + " and " + extraDataItem.TimeXDef.MaxValue.ToString() + "          ";
                return false;
            }

            // Value is valid
            editText.Error = null;
            return true;
        }
    }
}
