// Stand-in for Android.App notifications and pending intents (Mono.Android): the device keeps the posted notifications.
using System;
using Android.Content;
using Android.Host;

namespace Android.App
{
	[Flags]
	public enum NotificationFlags
	{
		ShowLights = 1,
		OngoingEvent = 2,
		Insistent = 4,
		OnlyAlertOnce = 8,
		AutoCancel = 16,
		NoClear = 32
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
		Immutable = 0x04000000,
		Mutable = 0x02000000
	}

	public class Notification : Java.Lang.Object
	{
		public int Id { get; internal set; }
		public string ChannelId { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string Ticker { get; set; }
		public int SmallIcon { get; set; }
		public int Number { get; set; }
		public bool Ongoing { get; set; }
		public NotificationFlags Flags { get; set; }
		public PendingIntent ContentIntent { get; set; }
		public override string ToString() => Title + ": " + Text;
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void CreateNotificationChannel(NotificationChannel channel) { }
		public void Notify(int id, Notification notification) => Device.Notify(id, notification);
		public void Cancel(int id) => Device.CancelNotification(id);
		public void CancelAll() => Device.CancelNotification(null);
	}

	public sealed partial class PendingIntent
	{
		private PendingIntent(Intent intent) => Intent = intent;

		public Intent Intent { get; }

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent(intent);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

		// What the system does when the pending intent fires (a tapped notification, a dispatched tag).
		public void Send() => Device.StartActivity(Application.Context, Intent, -1);
	}
}
