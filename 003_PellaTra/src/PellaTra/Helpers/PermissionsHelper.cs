/*
 * Checks a fixed list of location, camera, phone and storage permissions. Those not yet granted
 * are requested together in a single call.
 */
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using AndroidX.Core.Content;
using PellaTra.Enums;

namespace PellaTra.Helpers
{
    public static class PermissionsHelper
    {
        private static readonly string[] RuntimePermissions =
        {
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.Camera,
            Manifest.Permission.ReadPhoneState,
            Manifest.Permission.CallPhone,
            Manifest.Permission.ReadExternalStorage,
            Manifest.Permission.WriteExternalStorage
        };

        // Asks for the runtime permissions not yet granted (request code 0); true when all are granted
        public static bool GetAllPermissions(Activity activity, Context context, View view)
        {
            var missing = RuntimePermissions.Where(p => ContextCompat.CheckSelfPermission(context, p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
            {
                return true;
            }

            // The user's answer arrives later through the activity's permission-result callback. A
            // false result therefore means a request is pending, not that the permissions were
            // refused.
            activity.RequestPermissions(missing, (int)PermissionRequest.All);
            return false;
        }
    }
}
