// Stand-in for Android.Content.Context / ContextWrapper / BroadcastReceiver / ContentResolver / clipboard (Mono.Android).
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768
	}

	[Flags]
	public enum ReceiverFlags
	{
		NotExported = 4
	}

	public abstract partial class Context
	{
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string SearchService = "search";
		public const string TelephonyService = "phone";

		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { DataDir = Device.DataDir, PackageName = PackageName };
		public virtual Resources Resources => Resources.Instance;
		public virtual string PackageName => Device.PackageName;
		public virtual PackageManager PackageManager => PackageManager.Instance;
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual Java.IO.File FilesDir => Device.Folder("files");
		public virtual Java.IO.File CacheDir => Device.Folder("cache");
		public virtual Java.IO.File GetExternalFilesDir(string type) => Device.Folder(type == null ? "external/files" : "external/files/" + type);

		public string GetString(int resId) => Resources.GetString(resId);
		public string GetText(int resId) => Resources.GetText(resId);

		public virtual Java.Lang.Object GetSystemService(string name) => Device.GetSystemService(name);
		public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public virtual void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Device.RegisterReceiver(receiver, filter);
		/// <summary>
		/// The flags are dropped here, whereas Android uses NotExported to keep other apps'
		/// broadcasts from reaching the receiver.
		/// </summary>
		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags) => Device.RegisterReceiver(receiver, filter);
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Device.UnregisterReceiver(receiver);
		/// <summary>
		/// The mode is ignored here, whereas from Android 7 the world-readable and world-writeable
		/// modes throw a SecurityException.
		/// </summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
		public virtual Permission CheckSelfPermission(string permission) => Device.IsGranted(permission) ? Permission.Granted : Permission.Denied;
	}

	public partial class ContextWrapper
	{
		public ContextWrapper() { }
		/// <summary>
		/// This constructor does not keep the base context, whereas Android's ContextWrapper
		/// forwards its calls to it.
		/// </summary>
		public ContextWrapper(Context baseContext) { }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name { get; set; }
		public string Permission { get; set; }
		public bool Exported { get; set; }
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
		{
			var text = uri.ToString();
			var path = text.StartsWith("file://") ? text.Substring(7) : text;
			return System.IO.File.OpenRead(path);
		}
	}

	public class ClipData : Java.Lang.Object
	{
		public string Text { get; private set; }
		public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}

	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;
		public int Which { get; }
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public string PackageName { get; }
		public string ClassName { get; }
	}
}
