// Stand-in for Android.App notifications and pending intents (Mono.Android): the device keeps the posted notifications.
using System;
using Android.Content;
using Android.Host;

namespace Android.App
{
	[Flags]
	public enum NotificationFlags
	{
		OngoingEvent = 2,
		AutoCancel = 16
	}

	public enum NotificationImportance
	{
		Default = 3
	}

	public enum NotificationVisibility
	{
		Private = 0
	}

	[Flags]
	public enum PendingIntentFlags
	{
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
		public NotificationVisibility LockscreenVisibility { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		/// <summary>
		/// Empty here, whereas on Android 8 and later a notification posted to a channel that was
		/// never created is not shown.
		/// </summary>
		public void CreateNotificationChannel(NotificationChannel channel) { }
		public void Notify(int id, Notification notification) => Device.Notify(id, notification);
		public void Cancel(int id) => Device.CancelNotification(id);
	}

	public sealed partial class PendingIntent
	{
		private PendingIntent(Intent intent) => Intent = intent;

		public Intent Intent { get; }

		/// <summary>
		/// Ignores requestCode and flags, which Android uses to match or update an existing
		/// PendingIntent.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent(intent);
	}
}
