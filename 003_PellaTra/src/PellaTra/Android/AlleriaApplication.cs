/*
 * Holds the app's process-wide state in static members: feature and login-method switches, the
 * signed-in employee, login and scan data, and helpers created on first use. Initialise installs a
 * Java default uncaught-exception handler, then loads the switches once through
 * RefreshPhoneSettings. For each key a stored phone setting is used first, then the company
 * setting, then a hard-coded default when neither exists. After SetEmployeeDetails picks an
 * employee, RefreshLoginData builds a LoginData from the database that describes any open login,
 * its site and any running excursion. Close drops the cached objects so later reads rebuild them.
 */
using System;
using Android.App;
using Android.Util;
using AndroidX.Preference;
using PellaTra.Db;
using PellaTra.Helpers;
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra
{
    /// <summary>
    /// Every member of this class is static, so its state lasts for the whole process and not for
    /// one instance.
    /// </summary>
    [Application(Label = "PellaTra")]
    public class AlleriaApplication : Application
    {
        #region Constants

        /// <summary>
        /// Keys shared by the phone and company lookups. EnableFeatureTimesheets and
        /// DisableUnplannedSchedule appear as inline string literals instead of constants, so
        /// renaming a key means changing every literal as well.
        /// </summary>
        private const string KeyEnableQrcode = "EnableQRCodeLogin";
        private const string KeyEnableTelephone = "EnableTeleLogin";
        private const string KeyEnableManual = "EnableMTELogin";
        private const string KeyEnableCodebox = "EnableCodeBoxLogin";
        private const string KeyEnableNfc = "EnableNFCLogin";
        private const string KeyEnableManualDatetime = "EnableManualDatetime";
        private const string KeyEnableRetask = "EnableRetask";
        private const string KeyEnableSiteRef = "EnableSiteRef";
        private const string KeyEnableFeatureMessages = "EnableFeatureMessages";
        private const string KeyEnableFeatureExpenses = "EnableFeatureExpenses";
        private const string KeyEnableFeatureSurveys = "EnableFeatureSurveys";
        private const string KeyEnableFeatureAudits = "EnableFeatureAudits";
        private const string KeyHideSiteNumber = "HideSiteNumber";
        private const string KeyDisableAutologoutCorrection = "DisableAutLgoutCorrection";

        // Request codes double as the sync flags MainActivity syncs with when the started activity returns Ok
        public enum StartActivityRequestCodes
        {
            /// <summary>
            /// Status and AutoLogout have the same underlying value, so they are equal as enum
            /// values and a switch over a returned request code cannot tell them apart.
            /// </summary>
            Status = Tasks.DataSyncFlags.Transactions,
            AutoLogout = Tasks.DataSyncFlags.Transactions,
            /// <summary>
            /// The value is a bitwise OR, so this one code carries both the excursion flag and the
            /// extra-data flag.
            /// </summary>
            Excursion = Tasks.DataSyncFlags.Excursions | Tasks.DataSyncFlags.ExtraData,
            Survey = Tasks.DataSyncFlags.Surveys
        }
        #endregion

        #region Fields

        /// <summary>
        /// Guards RefreshPhoneSettings so settings load once per process. Nothing here resets it,
        /// not even Close, so a second Initialise does not reload settings.
        /// </summary>
        private static bool _refreshedPhoneSettings;

        /// <summary>
        /// Keeps a managed reference to the handler for as long as it is installed as the Java
        /// default.
        /// </summary>
        private static UncaughtExceptionHandler _exceptionHandler;
        /// <summary>
        /// Backing fields for the lazy properties below. A null value means the next read builds a
        /// fresh instance.
        /// </summary>
        private static TeamData _teamData;
        private static ScanData _scanData;
        private static GoogleHelper _googleHelper;
        private static ConnectivityHelper _connectivityHelper;

        #endregion


        #region Methods

        /// <summary>
        /// Until this runs, every switch keeps its default of false. The handler is installed
        /// before the settings load, so an uncaught failure during that load reaches it.
        /// </summary>
        public static void Initialise()
        {
            _exceptionHandler = new UncaughtExceptionHandler();
            // Replaces the default handler for every thread in the process.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = _exceptionHandler;
            RefreshPhoneSettings();
        }

       /// <summary>
       /// ScanData, GoogleHelper and ConnectivityHelper are rebuilt on their next read, because
       /// their getters recreate null values. LoginData and Employee stay null until
       /// RefreshLoginData or SetEmployeeDetails runs. TeamData and all the switches keep their
       /// values.
       /// </summary>
       public static void Close()
        {
            ScanData = null;
            GoogleHelper = null;
            ConnectivityHelper = null;
            LoginData = null;
            Employee = null;
            _exceptionHandler = null;
        }


        public static ApplicationIdEnum ApplicationId
        {
            get { return ApplicationIdEnum.PellaTra; }
        }

        public static string ApplicationName
        {
            get { return "PellaTra"; }
        }

        /// <summary>
        /// Applies a company-level value for one key. A null value means the company has no
        /// setting, so the first switch applies defaults: the five login methods, manual date/time,
        /// messages, expenses and surveys become true, and every other key becomes false. A
        /// non-null company value is used only when no phone setting is stored for the key, so a
        /// phone value takes precedence. Example: EnableRetask with neither a phone nor a company
        /// value reaches the first switch and sets EnableRetask to false. Unknown keys match no
        /// case and change nothing.
        /// </summary>
        public static void CheckForPropertyToSetFromCompanySetting(string key, string value)
        {
            try
            {
                if (value == null)
                {
                    switch (key)
                    {
                        case KeyEnableQrcode:
                            EnableQrCode = true;
                            break;
                        case KeyEnableTelephone:
                            EnableTelephone = true;
                            break;
                        case KeyEnableManual:
                            EnableManual = true;
                            break;
                        case KeyEnableCodebox:
                            EnableCodebox = true;
                            break;
                        case KeyEnableNfc:
                            EnableNfc = true;
                            break;
                        case KeyEnableManualDatetime:
                            EnableManualDateTime = true;
                            break;
                        case KeyEnableRetask:
                            EnableRetask = false;
                            break;
                        case KeyEnableSiteRef:
                            EnableSiteRef = false;
                            break;
                        case KeyEnableFeatureMessages:
                            EnableFeatureMessages = true;
                            break;
                        case KeyEnableFeatureExpenses:
                            EnableFeatureExpenses = true;
                            break;
                        case KeyEnableFeatureSurveys:
                            EnableFeatureSurveys = true;
                            break;
                        case KeyEnableFeatureAudits:
                            EnableFeatureAudits = false;
                            break;
                        case KeyHideSiteNumber:
                            HideSiteNumber = false;
                            break;
                        case "EnableFeatureTimesheets":
                            EnableFeatureTimesheets = false;
                            break;
                        case "DisableUnplannedSchedule":
                            DisableUnplannedSchedule = false;
                            break;
                        case KeyDisableAutologoutCorrection:
                            DisableAutologoutCorrection = false;
                            break;
                    }
                }
                else if (DbLogic.GetPhoneSetting<string>(key, null) == null)
                {
                    switch (key)
                    {
                        case KeyEnableQrcode:
                            EnableQrCode = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableTelephone:
                            EnableTelephone = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableManual:
                            EnableManual = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableCodebox:
                            EnableCodebox = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableNfc:
                            EnableNfc = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableManualDatetime:
                            EnableManualDateTime = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableRetask:
                            EnableRetask = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableSiteRef:
                            EnableSiteRef = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableFeatureMessages:
                            EnableFeatureMessages = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableFeatureExpenses:
                            EnableFeatureExpenses = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableFeatureSurveys:
                            EnableFeatureSurveys = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyEnableFeatureAudits:
                            EnableFeatureAudits = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyHideSiteNumber:
                            HideSiteNumber = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case "EnableFeatureTimesheets":
                            EnableFeatureTimesheets = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case "DisableUnplannedSchedule":
                            DisableUnplannedSchedule = SharedLogic.ConvertStringToBoolean(value);
                            break;
                        case KeyDisableAutologoutCorrection:
                            DisableAutologoutCorrection = SharedLogic.ConvertStringToBoolean(value);
                            break;
                    }
                }
            }
            catch (Java.Lang.Exception ex)
            {
                SharedLogic.LogException(Employee, "AlleriaApplication.CheckForPropertyToSetFromCompanySetting", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies a phone-level value for one key and falls back to the company value when the
        /// phone has none. The switch handles only thirteen keys. HideSiteNumber,
        /// DisableUnplannedSchedule and DisableAutologoutCorrection have no case, so a non-null
        /// phone value for them is ignored.
        /// </summary>
        public static void CheckForPropertyToSetFromPhoneSetting(string key, string value)
        {
            try
            {
                if (value == null)
                {
                    // Example: with no phone value for EnableNFCLogin and a company value of
                    // "true", the company method receives "true", finds no phone setting, and sets
                    // EnableNfc from ConvertStringToBoolean("true"). If the company value is also
                    // null, that method applies the hard-coded default.
                    var companyValue = DbLogic.GetCompanySetting<string>(key, null);

                    CheckForPropertyToSetFromCompanySetting(key, companyValue);
                    // Without this return the switch below would try to convert the null value.
                    return;
                }

                switch (key)
                {
                    case KeyEnableQrcode:
                        EnableQrCode = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableTelephone:
                        EnableTelephone = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableManual:
                        EnableManual = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableCodebox:
                        EnableCodebox = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableNfc:
                        EnableNfc = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableManualDatetime:
                        EnableManualDateTime = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableRetask:
                        EnableRetask = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableSiteRef:
                        EnableSiteRef = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableFeatureMessages:
                        EnableFeatureMessages = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableFeatureExpenses:
                        EnableFeatureExpenses = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableFeatureSurveys:
                        EnableFeatureSurveys = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case KeyEnableFeatureAudits:
                        EnableFeatureAudits = SharedLogic.ConvertStringToBoolean(value);
                        break;
                    case "EnableFeatureTimesheets":
                        EnableFeatureTimesheets = SharedLogic.ConvertStringToBoolean(value);
                        break;
                }
            }
            catch (Java.Lang.Exception ex)
            {
                SharedLogic.LogException(Employee, "AlleriaApplication.CheckForPropertyToSetFromPhoneSetting", ex);
                throw;
            }
        }

        #region Properties

        /// <summary>
        /// These switches are filled by the lookups above.
        /// </summary>
        public static bool EnableQrCode { get; set; }
        public static bool EnableTelephone { get; set; }
        public static bool EnableManual { get; set; }
        public static bool EnableCodebox { get; set; }
        public static bool EnableNfc { get; set; }
        public static bool EnableManualDateTime { get; set; }
        public static bool EnableRetask { get; set; }
        public static bool EnableSiteRef { get; set; }
        /// <summary>
        /// EnableTeam, EnableTimesheetsActual and EnableTimesheetsPlanned are never set by this
        /// class's lookups, so they change only through their setters.
        /// </summary>
        public static bool EnableTeam { get; set; }

        public static bool EnableFeatureMessages { get; set; }
        public static bool EnableFeatureExpenses { get; set; }
        public static bool EnableFeatureSurveys { get; set; }
        public static bool EnableFeatureAudits { get; set; }
        public static bool EnableFeatureTimesheets { get; set; }

        public static bool EnableTimesheetsActual { get; set; }
        public static bool EnableTimesheetsPlanned { get; set; }

        public static bool DisableUnplannedSchedule { get; set; }

        public static bool HideSiteNumber { get; set; }
        public static bool DisableAutologoutCorrection { get; set; }


        public static bool CancelledRegistrationVerification { get; set; }
        public static int RegistrationDetailsNotFoundCount { get; set; }

        public static Android.Runtime.JavaList<ServiceData> PhoneCommands { get; set; }


        /// <summary>
        /// Within this class, Employee changes only through SetEmployeeDetails,
        /// RefreshEmployeeDetails and Close, and LoginData only through RefreshLoginData and Close.
        /// </summary>
        public static Employee Employee { get; private set; }
        public static LoginData LoginData { get; private set; }
        /// <summary>
        /// Lazy getters replace a null backing field with a new instance on read, so these never
        /// return null. Among these four, only TeamData has a public setter.
        /// </summary>
        public static TeamData TeamData {   get { return _teamData ?? (_teamData = new TeamData()); } set { _teamData = value; } }
        public static ScanData ScanData { get { return _scanData ?? (_scanData = new ScanData()); } private set { _scanData = value; } }
        /// <summary>
        /// Built from the application Context on first read.
        /// </summary>
        public static GoogleHelper GoogleHelper { get { return _googleHelper ?? (_googleHelper = new GoogleHelper(Context)); } private set { _googleHelper = value; } }
        public static ConnectivityHelper ConnectivityHelper { get { return _connectivityHelper ?? (_connectivityHelper = new ConnectivityHelper(ApplicationName)); } private set { _connectivityHelper = value; } }

        public static bool FullSyncRequired { get; set; }
        #endregion

        /// <summary>
        /// Reads the SetupComplete flag from the default shared preferences. It is false when the
        /// key has never been written.
        /// </summary>
        public static bool IsSetup()
        {
            return PreferenceManager.GetDefaultSharedPreferences(Context).GetBoolean("SetupComplete", false);
        }

        /// <summary>
        /// Reads the AwaitingVerification flag, with the same false default when the key is absent.
        /// </summary>
        public static bool IsAwaitingVerification()
        {
            return PreferenceManager.GetDefaultSharedPreferences(Context).GetBoolean("AwaitingVerification", false);
        }

        public static void SetEmployeeDetails(Employee myEmployee)
        {
            // Does not touch LoginData; RefreshLoginData has to be called separately to match the
            // new employee.
            Employee = myEmployee;
        }

        /// <summary>
        /// Reloads the employee from the database by its id. It does nothing when no employee is
        /// set.
        /// </summary>
        public static void RefreshEmployeeDetails()
        {
            if (Employee == null)
            {
                return;
            }

            Employee = DbLogic.GetEmployee(Employee.EmployeeId);
        }

        /// <summary>
        /// Always replaces LoginData with a new instance, so values from an earlier login never
        /// carry over. Call this after SetEmployeeDetails, because Refresh leaves everything at its
        /// defaults when Employee is null.
        /// </summary>
        public static void RefreshLoginData()
        {
            LoginData = new LoginData();
            LoginData.Refresh(Employee);
        }

        /// <summary>
        /// Discards the current scan data by installing a fresh instance.
        /// </summary>
        public static void RefreshScanData()
        {
            ScanData = new ScanData();
        }

        /// <summary>
        /// Thirteen keys go through the phone method, which falls back to company values itself.
        /// The flag is set only after every lookup has returned, so if one throws, the next call
        /// retries the whole load.
        /// </summary>
        public static void RefreshPhoneSettings()
        {
            // Only refresh the phone settings once (per application restart).
            if (_refreshedPhoneSettings)
            {
                return;
            }

            CheckForPropertyToSetFromPhoneSetting(KeyEnableQrcode, DbLogic.GetPhoneSetting<string>(KeyEnableQrcode, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableTelephone, DbLogic.GetPhoneSetting<string>(KeyEnableTelephone, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableManual, DbLogic.GetPhoneSetting<string>(KeyEnableManual, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableCodebox, DbLogic.GetPhoneSetting<string>(KeyEnableCodebox, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableNfc, DbLogic.GetPhoneSetting<string>(KeyEnableNfc, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableManualDatetime, DbLogic.GetPhoneSetting<string>(KeyEnableManualDatetime, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableRetask, DbLogic.GetPhoneSetting<string>(KeyEnableRetask, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableSiteRef, DbLogic.GetPhoneSetting<string>(KeyEnableSiteRef, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableFeatureMessages, DbLogic.GetPhoneSetting<string>(KeyEnableFeatureMessages, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableFeatureExpenses, DbLogic.GetPhoneSetting<string>(KeyEnableFeatureExpenses, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableFeatureSurveys, DbLogic.GetPhoneSetting<string>(KeyEnableFeatureSurveys, null));
            CheckForPropertyToSetFromPhoneSetting(KeyEnableFeatureAudits, DbLogic.GetPhoneSetting<string>(KeyEnableFeatureAudits, null));
            CheckForPropertyToSetFromPhoneSetting("EnableFeatureTimesheets", DbLogic.GetPhoneSetting<string>("EnableFeatureTimesheets", null));

            // These three keys are resolved from company settings directly, because the phone
            // method has no case for them.
            CheckForPropertyToSetFromCompanySetting(KeyHideSiteNumber, DbLogic.GetCompanySetting<string>(KeyHideSiteNumber, null));
            CheckForPropertyToSetFromCompanySetting("DisableUnplannedSchedule", DbLogic.GetCompanySetting<string>("DisableUnplannedSchedule", null));
            CheckForPropertyToSetFromCompanySetting(KeyDisableAutologoutCorrection, DbLogic.GetCompanySetting<string>(KeyDisableAutologoutCorrection, null));

            _refreshedPhoneSettings = true;
        }

        #endregion
    }

    #region UncaughtExceptionHandler (subclass)

    /// <summary>
    /// Installed as the Java default handler by Initialise. It logs the throwable's message and
    /// ignores any failure of the logging itself, then rethrows the same throwable so it is not
    /// treated as handled.
    /// </summary>
    class UncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        #region Implementation of IUncaughtExceptionHandler

        public void UncaughtException(Java.Lang.Thread thread, Java.Lang.Throwable ex)
        {
            try
            {
                // Only ex.Message is logged, so the stack trace is not part of this entry.
                SharedLogic.Log(LogPriority.Error, AlleriaApplication.Employee, "AlleriaApplication.UncaughtException", ex.Message);
            }
            catch 
            {
                // ignored
            }

            throw ex;
        }

        #endregion
    }

    #endregion

    #region LoginData (subclass)

    /// <summary>
    /// Snapshot of the employee's current login, read from the database by Refresh. A new instance
    /// has IsLoggedIn false and every other value at its default.
    /// </summary>
    public class LoginData
    {
        public bool IsLoggedIn { get; set; }

        public bool IsOnExcursion { get; set; }

        public Guid? SiteUniqueId { get; set; }
        public string SiteName { get; set; }
        public string SiteAddress { get; set; }

        public DateTime LoggedInDateTime { get; set; }

        public int OpenTimeId { get; set; }

        public long OpenScheduleId { get; set; }

        public DateTime ExcursionStartDateTime { get; set; }

        public bool IsFirstLogin { get; set; }

        /// <summary>
        /// Fills the snapshot from the database: whether today has any transactions, then, when an
        /// open time record exists, the login time, site and any excursion. With no open time, only
        /// IsFirstLogin is set.
        /// </summary>
        protected internal void Refresh(Employee Employee)
        {
            if (Employee == null)
            {
                return;
            }

            // Check if this is login 1 or more than 1 for today.
            var transactions = DbLogic.GetTodaysTransactions(Employee.EmployeeId);
            // Zero transactions today makes this the first login. One or more makes it false.
            IsFirstLogin = transactions.Count == 0;


            var openTime = DbLogic.GetOpenTime(Employee.EmployeeId);
            if (openTime != null)
            {
                OpenTimeId = openTime.TimeId;
                // 0 stands for no matched schedule.
                OpenScheduleId = openTime.MatchedScheduleId ?? 0;

                IsLoggedIn = true;
                LoggedInDateTime = openTime.LoginDateTime;
                SiteUniqueId = openTime.InSiteUniqueId;

                // Name fallback: when the open time has no site, or its site is not in the local
                // database, the name comes from the current scan data. When that name is empty,
                // the flavoured floating-site string is used instead. In both fallback cases the
                // address stays unset.
                if (openTime.InSiteUniqueId != null)
                {
                    var site = DbLogic.GetSite(openTime.InSiteUniqueId);
                    if (site == null)
                    {
                        SiteName = string.IsNullOrEmpty(AlleriaApplication.ScanData.SiteName) ? SharedLogic.ApplySiteFlavour(Resource.String.FloatingSite) : AlleriaApplication.ScanData.SiteName;
                    }
                    else
                    {
                        // Example: reference A7 and name Depot give "(A7) Depot". The two address
                        // lines are joined with CR LF.
                        SiteName = "(" + site.ReferenceNo + ") " + site.SiteName;
                        SiteAddress = site.Address1 + "\r\n" + site.Address2;
                    }
                }
                else
                {
                    SiteName = string.IsNullOrEmpty(AlleriaApplication.ScanData.SiteName) ? SharedLogic.ApplySiteFlavour(Resource.String.FloatingSite) : AlleriaApplication.ScanData.SiteName;
                }

                // An excursion linked to the open time marks the employee as on excursion and
                // records its start date.
                var excursion = DbLogic.GetExcursionByTimeId(openTime.TimeId);
                if (excursion != null)
                {
                    IsOnExcursion = true;
                    ExcursionStartDateTime = excursion.StartDate;
                }
            }
        }

        /// <summary>
        /// Gives the opposite of the current state: Logout while logged in, Login otherwise.
        /// </summary>
        public SharedLogic.ActionTypeEnum ActionType
        {
            get { return IsLoggedIn ? SharedLogic.ActionTypeEnum.Logout : SharedLogic.ActionTypeEnum.Login; }
        }
    }

    #endregion
}
