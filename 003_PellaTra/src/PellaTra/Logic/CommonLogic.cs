/*
 * Small helpers shared across the app. They truncate and parse dates, decode base64 text, show
 * toasts, and convert dp and percentages to pixels from display metrics. They also read package
 * and telephony details, and wrap .NET values in Java objects so they can pass through Java-typed
 * APIs and come back out.
 */
using System;
using System.Globalization;
using System.Text;
using Android.App;
using Android.Content;
using Android.Telephony;
using Android.Views;
using Android.Widget;

namespace PellaTra.Logic
{
    public enum NotificationTypeEnum
    {
        LongBottomRed,
        LongBottomGreen
    }

    public static class CommonLogic
    {
        public const int ACTIVITY_RESULT_AUTO_LOGOUT = 1;

        /// <summary>
        /// Drops the sub-second ticks and keeps Kind, so 12:00:05.750 becomes 12:00:05.
        /// </summary>
        public static DateTime Fixed(this DateTime value)
        {
            return new DateTime(value.Ticks - value.Ticks % TimeSpan.TicksPerSecond, value.Kind);
        }

        public static DateTime ParseDate(string value)
        {
            // Null, empty or unparseable text gives DateTime.MinValue instead of null.
            return TryParseDate(value) ?? DateTime.MinValue;
        }

        public static DateTime? TryParseDate(string value)
        {
            // The invariant culture makes parsing independent of the phone's locale settings.
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                return result;
            }
            return null;
        }

        public static string DecodeFrom64(string value)
        {
            // Throws on null or on text that is not valid base64; decoded bytes are read as UTF-8.
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        public static void ApplyNotification(string text, NotificationTypeEnum type)
        {
            Toast.MakeText(Application.Context, text, ToastLength.Long).Show();
        }

        public static int DpToInt(Context context, int dp)
        {
            // Adding 0.5 before truncating rounds to the nearest pixel, so 3 dp at density 1.5 is
            // 4.5 + 0.5 = 5 rather than 4.
            return (int)(dp * context.Resources.DisplayMetrics.Density + 0.5f);
        }

        public static int PercentToInt(Context context, int percent)
        {
            // Integer math multiplies before dividing, so 33% of 1080 px is 35640 / 100 = 356,
            // with the fraction dropped.
            return GetDisplayWidth(context) * percent / 100;
        }

        public static int GetDisplayWidth(Context context)
        {
            return context.Resources.DisplayMetrics.WidthPixels;
        }

        public static string GetVersionName()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }

        public static string GetDeviceIMEI(Activity activity, View view)
        {
            return ((TelephonyManager)activity.GetSystemService(Context.TelephonyService)).DeviceId;
        }

        public static string GetNetworkCountryIso()
        {
            return ((TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService)).NetworkCountryIso;
        }

        public static Java.Lang.Object ToJavaObject<T>(this T value)
        {
            // Null stays null, and a value that already is a Java.Lang.Object is returned as is.
            // Anything else is boxed in a JavaHolder that ToNetObject can unwrap.
            return value == null ? null : value as Java.Lang.Object ?? new JavaHolder<T>(value);
        }

        public static T ToNetObject<T>(this Java.Lang.Object value)
        {
            // Unwraps a holder of the same T, or casts a plain Java object. A holder of another
            // type, or a non-matching object, gives default(T).
            return value is JavaHolder<T> holder ? holder.Value : value is T item ? item : default;
        }

        private class JavaHolder<T> : Java.Lang.Object
        {
            public readonly T Value;

            public JavaHolder(T value)
            {
                Value = value;
            }
        }
    }
}
