// Stand-in for Android.Content.PM (Mono.Android): package, application info, permissions and manifest enums.
using System;

namespace Android.Content.PM
{
	public enum Permission
	{
		Granted = 0,
		Denied = -1
	}

	[Flags]
	public enum ConfigChanges
	{
		Mcc = 1,
		Mnc = 2,
		Locale = 4,
		Touchscreen = 8,
		Keyboard = 16,
		KeyboardHidden = 32,
		Navigation = 64,
		Orientation = 128,
		ScreenLayout = 256,
		UiMode = 512,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		public string DataDir { get; set; }
		public string PackageName { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public long LongVersionCode => VersionCode;
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public const string FeatureCamera = "android.hardware.camera";
		public const string FeatureCameraAutofocus = "android.hardware.camera.autofocus";
		public const string FeatureNfc = "android.hardware.nfc";
		public const string FeatureTelephony = "android.hardware.telephony";
		public const string FeatureLocationGps = "android.hardware.location.gps";

		/// <summary>
		/// Every feature name counts as present here, while the real PackageManager answers from
		/// the features the device declares.
		/// </summary>
		public bool HasSystemFeature(string name) => true;

		// The app's own package answers the version of its AndroidManifest.xml.
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = Android.Host.ResourceTable.Manifest?.Root;
			// Any package other than the manifest's own gets version 1.0 and code 1 here, where
			// Android throws PackageManager.NameNotFoundException.
			if (manifest == null || (string)manifest.Attribute("package") != packageName) return new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
			return new PackageInfo { PackageName = packageName, VersionName = (string)manifest.Attribute(Android.Host.ResourceTable.AndroidNs + "versionName"), VersionCode = (int)manifest.Attribute(Android.Host.ResourceTable.AndroidNs + "versionCode") };
		}
		public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
	}
}
