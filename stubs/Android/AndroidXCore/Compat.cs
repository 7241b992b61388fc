// Stand-in for AndroidX.Core.App.ActivityCompat (Xamarin.AndroidX.Core): permission requests forwarded to the activity.
using Android.App;
using Android.Content.PM;

namespace AndroidX.Core.App
{
	public class ActivityCompat : Java.Lang.Object
	{
		/// <summary>
		/// Forwards straight to the activity, without AndroidX's check that each permission is
		/// non-empty, which throws IllegalArgumentException.
		/// </summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);

		public interface IOnRequestPermissionsResultCallback
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
		}
	}
}
