// Stand-in for AndroidX.Core.App.NotificationCompat.Builder (Xamarin.AndroidX.Core): fills an Android.App.Notification; the stand-in phone makes no sound.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly string channelId;
			int icon, number;
			string title, text, ticker;
			bool autoCancel, ongoing;
			PendingIntent contentIntent;

			public Builder(Context context, string channelId) { this.channelId = channelId; }

			public Builder SetSmallIcon(int value) { icon = value; return this; }
			public Builder SetContentTitle(string value) { title = value; return this; }
			public Builder SetContentText(string value) { text = value; return this; }
			public Builder SetTicker(string value) { ticker = value; return this; }
			public Builder SetNumber(int value) { number = value; return this; }
			/// <summary>
			/// Ignores the priority in this stub, unlike the library builder, which stores it on
			/// the built notification.
			/// </summary>
			public Builder SetPriority(int value) => this;
			public Builder SetSound(Android.Net.Uri value) => this;
			public Builder SetAutoCancel(bool value) { autoCancel = value; return this; }
			public Builder SetOngoing(bool value) { ongoing = value; return this; }
			public Builder SetContentIntent(PendingIntent value) { contentIntent = value; return this; }

			public Notification Build()
			{
				var notification = new Notification { ChannelId = channelId, SmallIcon = icon, Title = title, Text = text, Ticker = ticker, Number = number, Ongoing = ongoing, ContentIntent = contentIntent };
				if (autoCancel) notification.Flags |= NotificationFlags.AutoCancel;
				if (ongoing) notification.Flags |= NotificationFlags.OngoingEvent;
				return notification;
			}
		}
	}
}
