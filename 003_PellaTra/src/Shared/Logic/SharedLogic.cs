/*
 * Collects app-wide helpers: wording substitution, cached settings, sync-date storage, logging,
 * location comparison, bitmap decoding and rotation, and small clipboard, link and browser
 * utilities. Most settings are read lazily from DbLogic into static fields on first use and are
 * kept until Clear sets them all back to null, after which the next access reloads them. The
 * Apply…Flavour methods load a configured term and swap it for a default word in a string, in
 * capitalised and lower-case forms. Logging writes AppLog rows through DbLogic and never lets its
 * own failures escape. Bitmap decoding reads the image bounds first to choose a power-of-two
 * sample size, then decodes the pixels.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using PellaTra.Db;
using Java.Lang;
using System;

namespace PellaTra.Logic
{
    public static class SharedLogic
    {
        public enum ActionTypeEnum
        {
            Login,
            Logout
        }
        public enum TimeXDefFilterEnum
        {
            ShowOnLogIn,
            ShowOnLogOut,
            ShowOnExcursion
        }
        public enum DataTypeEnum
        {
            /// <summary>
            /// Each member takes its value from ExtraDataDataTypeEnum, so casting between the two
            /// enums keeps the meaning.
            /// </summary>
            Numeric = ExtraDataDataTypeEnum.Number,
            Alphanumeric = ExtraDataDataTypeEnum.Text,
            Decimal = ExtraDataDataTypeEnum.DecimalNumber
        }

        public const string PreferencesSingleUser = "SingleUser";
        public const string PreferencesSingleUserPin = "SingleUserPin";

        /// <summary>
        /// These are lazy caches: null means not yet loaded. The nullable bools let a cached false
        /// be told apart from an unloaded value.
        /// </summary>
        private static string _ProductFlavour;
        private static string _SiteFlavour;
        private static string _EmployeeFlavour;
        private static string _TripFlavour;
        private static string _SurveyFlavour;
        private static string _SurveyItemFlavour;
        private static string _CountryCode;
        private static string _HelpdeskNumber;
        private static bool? _SupportSchedules;
        private static bool? _SupportPhotos;

        public const string TaskStartedBroadcast = "com.lantalor.dorvibex.taskstarted";
        public const string TaskCompletedBroadcast = "com.lantalor.dorvibex.taskcompleted";
        public const string TaskCancelledBroadcast = "com.lantalor.dorvibex.taskcancelled";
        public const string NfcReadBroadcast = "com.lantalor.dorvibex.nfcread";
        public const string NfcWriteBroadcast = "com.lantalor.dorvibex.nfcwrite";
        public const string MoveToLocationBroadcast = "com.lantalor.dorvibex.movetolocation";
        public const string MoveToDestinationBroadcast = "com.lantalor.dorvibex.movetodestination";

        public const string NfcMimeType = "text/vnd.dorvibex.nfc";
        public const string LAST_EXTRA = "extra";
        public const int RequestMap = 10;

        /// <summary>
        /// Resets every cache field above, so each one is read again from DbLogic on its next use.
        /// The constants and enums are not affected.
        /// </summary>
        public static void Clear()
        {
            _ProductFlavour = null;
            _SiteFlavour = null;
            _EmployeeFlavour = null;
            _TripFlavour = null;
            _SurveyFlavour = null;
            _SurveyItemFlavour = null;
            _CountryCode = null;
            _HelpdeskNumber = null;
            _SupportSchedules = null;
            _SupportPhotos = null;
        }

        public static string ApplyProductFlavour(string value)
        {
            // A cached "Default" is treated like no value, so the setting is read again on every
            // call until some other value is stored.
            if (_ProductFlavour == null || _ProductFlavour.Equals("Default"))
            {
                _ProductFlavour = DbLogic.GetCompanySetting<string>("ProductFlavour", "Default");
            }
            // Replaces both the upper-case and lower-case forms. With a flavour of "Abc", "ETN
            // etn" becomes "Abc abc".
            return value.Replace("ETN", _ProductFlavour).Replace("etn", _ProductFlavour.ToLower());
        }

        public static string ApplySurveyFlavour(int ValueId)
        {
            var value = Application.Context.GetText(ValueId);

            if (_SurveyFlavour == null)
            {
                _SurveyFlavour = DbLogic.GetCompanySetting<string>("SurveyFlavour", "Survey");
            }
            // Replacement works on substrings and is case-sensitive. "Surveys" becomes the flavour
            // followed by "s", while "SURVEY" is left unchanged.
            return value.Replace("Survey", _SurveyFlavour).Replace("survey", _SurveyFlavour.ToLower());
        }

        public static string ApplySurveyItemFlavour(int ValueId)
        {
            var value = Application.Context.GetText(ValueId);

            if (_SurveyItemFlavour == null)
            {
                _SurveyItemFlavour = DbLogic.GetCompanySetting<string>("SurveyItemFlavour", "Item");
            }

            // The same substring rule applies, so any longer word containing "Item" or "item" is
            // also rewritten.
            return value.Replace("Item", _SurveyItemFlavour).Replace("item", _SurveyItemFlavour.ToLower());
        }

        public static string ApplySiteFlavour(int ValueId)
        {
            var value = Application.Context.GetText(ValueId);

            if (_SiteFlavour == null)
            {
                _SiteFlavour = DbLogic.GetCompanySetting<string>("SiteFlavour", "Site");
            }
            return value.Replace("Site", _SiteFlavour).Replace("site", _SiteFlavour.ToLower());
        }

        public static string ApplyEmployeeFlavour(int ValueId)
        {
            var value = Application.Context.GetText(ValueId);

            if (_EmployeeFlavour == null)
            {
                _EmployeeFlavour = DbLogic.GetCompanySetting<string>("EmployeeFlavour", "Employee");
            }
            return value.Replace("Employee", _EmployeeFlavour).Replace("employee", _EmployeeFlavour.ToLower());
        }

        public static string ApplyTripFlavour(int ValueId)
        {
            var value = Application.Context.GetText(ValueId);

            if (_TripFlavour == null)
            {
                _TripFlavour = DbLogic.GetCompanySetting<string>("TripFlavour", "Trip");
            }
            return value.Replace("Trip", _TripFlavour).Replace("trip", _TripFlavour.ToLower());
        }

        public static bool SupportSchedules
        {
            get
            {
                if (_SupportSchedules == null)
                {
                    // Defaults to false when the phone setting is absent. Once cached, the value
                    // stays until Clear is called.
                    _SupportSchedules = DbLogic.GetPhoneSetting<bool>("SupportSchedules", false);
                }
                return (bool)_SupportSchedules;
            }
        }

        public static bool SupportPhotos
        {
            get
            {
                if (_SupportPhotos == null)
                {
                    _SupportPhotos = DbLogic.GetPhoneSetting<bool>("SupportPhotos", false);
                }
                return (bool)_SupportPhotos;
            }
        }

        public static string CountryCode
        {
            get
            {
                if (_CountryCode == null)
                {
                    // Falls back to "UK" when the company setting is absent.
                    _CountryCode = DbLogic.GetCompanySetting<string>("CountryCode", "UK");
                }
                return _CountryCode;
            }
        }

        public static string HelpdeskNumber
        {
            get
            {
                if (_HelpdeskNumber == null)
                {
                    // Reads the phone setting first and falls back to the company setting. If both
                    // are missing the result is null, the cache stays empty, and both are queried
                    // again on the next access.
                    _HelpdeskNumber = DbLogic.GetPhoneSetting<string>("Helpdesk", DbLogic.GetCompanySetting<string>("Helpdesk", null));
                }
                return _HelpdeskNumber;
            }
        }

        public static bool IsTripEnabled()
        {
            // Stored as an integer flag: only 1 counts as enabled, and any other value or a
            // missing setting counts as disabled. These three flags are not cached and are read on
            // every call.
            return DbLogic.GetCompanySetting<int>("IsTripEnabled", 0) == 1;
        }

        public static bool AutoStartTrip()
        {
            return DbLogic.GetCompanySetting<int>("AutoStartTrip", 0) == 1;
        }

        public static bool SilentAutoTrip()
        {
            return DbLogic.GetCompanySetting<int>("SilentAutoTrip", 0) == 1;
        }

        public static DateTime GetLastSyncDate()
        {
            return CommonLogic.ParseDate(DbLogic.GetCompanySetting<string>("LastSyncDate", null));
        }

        public static void ClearLastSyncDate()
        {
            // Stores an empty string rather than removing the setting.
            DbLogic.SetCompanySetting<string>("LastSyncDate", "");
        }

        public static void SetLastSyncDate(DateTime LastSyncDate)
        {
            // Written as year/month/day with 24-hour time, the same setting that GetLastSyncDate
            // reads back.
            DbLogic.SetCompanySetting<string>("LastSyncDate", LastSyncDate.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        public static void LogException(Employee Employee, string Context, System.Exception Ex)
        {
            // Stores only the exception's message at Error priority, not its type or stack trace.
            Log(LogPriority.Error, Employee, Context, Ex.Message);
        }

        public static void Log(LogPriority LogPriority, Employee Employee, string Context, string Message)
        {
            // Any failure while building or saving the log entry is swallowed, so logging never
            // throws to the caller.
            try
            {
                var log = new AppLog()
                {
                    Context = Context,
                    LogDate = DateTime.UtcNow,
                    LogType = LogPriority.ToString(),
                    Message = Message
                };
                // EmployeeId is left unset when no employee is given.
                if (Employee != null)
                {
                    log.EmployeeId = Employee.EmployeeId;
                }
                DbLogic.SaveAppLog(log);
            }
            catch { }
        }

        /// <summary>
        /// Chooses between two fixes. A missing fix loses, and a fix more than two minutes newer
        /// wins outright. Otherwise accuracy decides, with recency and provider used to break ties.
        /// </summary>
        public static Location DetermineBetterLocation(Location FirstLocation, Location SecondLocation)
        {
            if (FirstLocation == null) { return SecondLocation; }
            if (SecondLocation == null) { return FirstLocation; }

            // Location.Time is in milliseconds, so 120000 is two minutes either way.
            var timeDelta = FirstLocation.Time - SecondLocation.Time;
            var isSignificantlyNewer = timeDelta > 120000L;
            var isSignificantlyOlder = timeDelta < -120000L;
            var isNewer = timeDelta > 0;

            if (isSignificantlyNewer)
                return FirstLocation;
            else if (isSignificantlyOlder)
                return SecondLocation;

            // Accuracy is a radius in metres, so smaller is better; the difference is truncated to
            // int. For example, a first fix 30 s newer at 50 m against one at 40 m gives 10. That
            // is less accurate but not by more than 200, so the first fix wins only if both come
            // from the same provider.
            var accuracyDelta = (int)(FirstLocation.Accuracy - SecondLocation.Accuracy);
            var isLessAccurate = accuracyDelta > 0;
            var isMoreAccurate = accuracyDelta < 0;
            var isSignificantlyLessAccurate = accuracyDelta > 200;

            var isFromSameProvider = FirstLocation.Provider.Equals(SecondLocation.Provider);

            if (isMoreAccurate)
            {
                return FirstLocation;
            }
            else if (isNewer && !isLessAccurate)
            {
                return FirstLocation;
            }
            else if (isNewer && !isSignificantlyLessAccurate && isFromSameProvider)
            {
                return FirstLocation;
            }

            // Reached when the first fix is not newer and not more accurate. Also reached when it
            // is newer but less accurate and either comes from another provider or is more than
            // 200 m worse.
            return SecondLocation;
        }

        public static Bitmap DecodeSampledBitmap(string FilePath, int ReqWidth, int ReqHeight)
        {
            var options = new BitmapFactory.Options();
            // This first pass fills only OutWidth and OutHeight, without allocating pixel memory.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(FilePath, options);

            // Must run between the two decodes, since it needs the bounds from the first pass.
            options.InSampleSize = CalculateInSampleSize(options, ReqWidth, ReqHeight);

            options.InJustDecodeBounds = false;
            options.InPreferredConfig = Bitmap.Config.Argb8888;
            // The second pass decodes the pixels at the chosen sample size in ARGB_8888.
            return BitmapFactory.DecodeFile(FilePath, options);
        }

        public static Bitmap DecodeSampledBitmap(byte[] ImageData, int ReqWidth, int ReqHeight)
        {
            var options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // Uses the same two passes as the file overload, reading the whole byte array each
            // time.
            BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length, options);

            options.InSampleSize = CalculateInSampleSize(options, ReqWidth, ReqHeight);

            options.InJustDecodeBounds = false;
            options.InPreferredConfig = Bitmap.Config.Argb8888;
            return BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length, options);
        }

        /// <summary>
        /// Returns 1 when the image already fits. Otherwise it keeps doubling while both halved
        /// dimensions, divided by the current size, still exceed the request. The decoded image
        /// then stays at least as large as requested.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options Options, int ReqWidth, int ReqHeight)
        {
            var width = Options.OutWidth;
            var height = Options.OutHeight;
            var inSampleSize = 1;

            if (height > ReqHeight || width > ReqWidth)
            {
                var halfWidth = width / 2;
                var halfHeight = height / 2;

                // Example: 4000x3000 requested at 800x600 halves to 2000x1500. The size goes 1 to
                // 2 because 2000>800 and 1500>600, then 2 to 4 because 1000>800 and 750>600. It
                // stops at 4 because 500 is not above 800, which yields about 1000x750.
                while ((halfHeight / inSampleSize) > ReqHeight
                   && (halfWidth / inSampleSize) > ReqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        public static Bitmap RotateBitmap(Bitmap Image, int Orientation)
        {
            var matrix = new Matrix();
            // The int is cast to an Android.Media.Orientation value, and each case builds the
            // transform described in its comment.
            switch ((Android.Media.Orientation)Orientation)
            {
                case Android.Media.Orientation.FlipHorizontal:  // left right reversed mirror
                    matrix.SetScale(-1, 1);
                    break;
                case Android.Media.Orientation.FlipVertical:  // upside down mirror
                    matrix.SetRotate(180);
                    matrix.PostScale(-1, 1);
                    break;
                case Android.Media.Orientation.Transpose:  // flipped about top-left <--> bottom-right axis
                    matrix.SetRotate(90);
                    matrix.PostScale(-1, 1);
                    break;
                case Android.Media.Orientation.Transverse:  // flipped about top-right <--> bottom-left axis
                    matrix.SetRotate(-90);
                    matrix.PostScale(-1, 1);
                    break;
                case Android.Media.Orientation.Rotate90:  // rotate 90 clockwise
                    matrix.SetRotate(90);
                    break;
                case Android.Media.Orientation.Rotate180:  // rotate 180
                    matrix.SetRotate(180);
                    break;
                case Android.Media.Orientation.Rotate270:  // rotate 270 clockwise
                    matrix.SetRotate(-90);
                    break;
                default:
                    // Normal or unrecognised orientations return the same bitmap, unchanged and
                    // not recycled.
                    return Image;
            }
            var bmRotated = Bitmap.CreateBitmap(Image, 0, 0, Image.Width, Image.Height, matrix, true);
            // The source is recycled once the transformed copy exists, so after a transform
            // callers must use only the returned bitmap.
            Image.Recycle();
            return bmRotated;
        }

        public static bool ConvertStringToBoolean(string Value)
        {
            try
            {
                // Accepts "true" or "false" in any letter case; a null string gives false.
                return System.Convert.ToBoolean(Value);
            }
            catch
            {
                // Falls back to a number: "0" gives false and any other value in Int16 range gives
                // true. Text that is neither throws from this call.
                return System.Convert.ToBoolean(System.Convert.ToInt16(Value));
            }
        }

        public static void MakeTextViewHyperlink(TextView MyTextView)
        {
            var myString = new SpannableStringBuilder();
            myString.Append(MyTextView.Text);
            // A span targeting "#" over the whole text makes it render as a link.
            // ExclusiveExclusive keeps text inserted at either edge outside the span.
            myString.SetSpan(new URLSpan("#"), 0, myString.Length(), SpanTypes.ExclusiveExclusive);
            MyTextView.SetText(myString, TextView.BufferType.Spannable);
        }

        public static void DeletePhoto(string FullPath)
        {
            try
            {
                var file = new Java.IO.File(FullPath);
                // A missing file is not an error. Only failures during the check or delete are
                // logged and then rethrown.
                if (file.Exists()) file.Delete();
            }
            catch (System.Exception ex)
            {
                LogException(AlleriaApplication.Employee, "SharedLogic.DeletePhoto", ex);
                throw;
            }
        }

        public static void CopyTextToClipboard(Context Context, string CopyText)
        {
            var clipBoard = Context.GetSystemService(Context.ClipboardService) as Android.Content.ClipboardManager;
            var clip = ClipData.NewPlainText("Dorvibex", CopyText);
            // Replaces whatever the primary clipboard held before.
            clipBoard.PrimaryClip = clip;
        }

        public static void OpenBrowser(Context Context, string Url)
        {
            var uri = Android.Net.Uri.Parse(Url);
            if (string.IsNullOrEmpty(uri.Scheme))
            {
                uri = Android.Net.Uri.Parse("http://" + Url);
            }
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
            // StartActivity throws if no installed app can handle the view intent.
            Context.StartActivity(intent);
        }
    }
}
