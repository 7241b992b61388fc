/*
 * Wraps the Android NotificationManager in a lazily created singleton that posts and cancels
 * status-bar notifications on one default channel. The DisplayAlert overloads keep either one
 * replaceable alert or a dictionary of alerts keyed by message text. When the same text repeats,
 * they raise its badge number and play sound only inside a daily time window. Display posts a
 * one-off notification, while Hide, HideAlert, HideAll and RemoveAlert cancel or forget
 * notifications by id or by text. Ids come from one shared counter, which lets HideAll cancel
 * every id from 0 up to the latest.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using PellaTra.Logic;
using AndroidX.Core.App;



namespace PellaTra
{
    public sealed class AlleriaNotifyManager
    {

        #region Constants

        private const string DefaultChannelId = "ezidefault";
        private const string DefaultChannelName = "Dorvibex";

        #endregion

        #region Nested type: AlleriaAlertNotification

        /// <summary>
        /// Pairs a notification id with its builder, so a later alert with the same text can modify
        /// and repost the same notification.
        /// </summary>
        public class AlleriaAlertNotification
        {


            public int NotificationId { get; set; }
            public NotificationCompat.Builder NotificationBuilder { get; set; }

            public AlleriaAlertNotification(int notificationId, NotificationCompat.Builder notificationBuilder)
            {
                NotificationBuilder = notificationBuilder;
                NotificationId = notificationId;
            }
        }

        #endregion

        #region Singleton members

        /// <summary>
        /// Used with the double-checked lock in Instance; volatile makes other threads see the
        /// fully constructed manager once the field is non-null.
        /// </summary>
        private static volatile AlleriaNotifyManager ManagerInstance;
        private static readonly object InstanceLock = new object();

        #region Singleton construction

        /// <summary>
        /// The `as` cast leaves NotificationManager null if the service is unavailable, so the
        /// posting and hiding methods all return early on null.
        /// </summary>
        private AlleriaNotifyManager()
        {
            NotificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            AlertList = new Android.Runtime.JavaDictionary<string, AlleriaAlertNotification>();
            SingleAlert = null;

            NotificationCounter = 0;

            // If on Android 8 and up, we have to create the notification channel.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            // On API 26 and later a notification posted to a missing channel is not shown, and
            // every builder here uses DefaultChannelId, so the channel must exist before any post.
            CreateNotificationChannel(DefaultChannelId, DefaultChannelName, NotificationImportance.Default);
        }

        #endregion

        #region Singleton retrieval

        public static AlleriaNotifyManager Instance
        {
            get
            {
                if (ManagerInstance == null)
                {
                    lock (InstanceLock)
                    {
                        if (ManagerInstance == null)
                        {
                            ManagerInstance = new AlleriaNotifyManager();
                        }
                    }
                }

                return ManagerInstance;
            }
        }

        #endregion

        #region Singleton destruction

        /// <summary>
        /// Cancels all tracked notification ids when the instance is finalized.
        /// </summary>
        ~AlleriaNotifyManager()
        {
            HideAll();
        }

        #endregion

        #endregion




        #region Fields

        readonly NotificationManager NotificationManager;
        /// <summary>
        /// Maps message text to its alert for the grouped mode; HideAll replaces it with an empty
        /// dictionary.
        /// </summary>
        Android.Runtime.JavaDictionary<string, AlleriaAlertNotification> AlertList;
        /// <summary>
        /// Holds the alert from the onlyShowOne mode, which is kept outside AlertList, so HideAlert
        /// cannot reach it.
        /// </summary>
        AlleriaAlertNotification SingleAlert;
        /// <summary>
        /// Holds the last id handed out; it starts at 0 and is incremented before use, so the first
        /// id is 1.
        /// </summary>
        int NotificationCounter;

        #endregion

        #region Methods
        /// <summary>
        /// Returns the posted notification id, or 0 when no NotificationManager is available.
        /// </summary>
        public int DisplayAlert(string applicationName, int iconId, String message, Type activityToRun, DateTime soundOffTime, DateTime soundOnTime, bool onlyShowOne)
        {
            if (NotificationManager == null)
            {
                return 0;
            }

            // A null message becomes empty text, used both for display and as the grouping key.
            if (string.IsNullOrEmpty(message))
            {
                message = string.Empty;
            }

            AlleriaAlertNotification alertNotification;

            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, DefaultChannelId);
            var currTime = CommonLogic.Fixed(DateTime.Now);

            // In single mode the previous alert is cancelled and a new id is issued, so at most
            // one such alert is visible at a time.
            if (onlyShowOne)
            {
                if (SingleAlert != null)
                {
                    NotificationManager.Cancel(SingleAlert.NotificationId);
                    SingleAlert = null;
                }

                NotificationCounter++;

                builder.SetSmallIcon(iconId);
                builder.SetContentText(message);
                // Sound plays only when soundOnTime <= now < soundOffTime by time of day. For
                // example, with on 08:00 and off 22:00, 12:00 plays sound and 23:00 does not. If
                // the on time is not earlier than the off time, no time passes both tests.
                if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                {
                    builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                }

                alertNotification = new AlleriaAlertNotification(NotificationCounter, builder);
                SingleAlert = alertNotification;
            }
            else
            {
                // The first alert with a given text gets a new id and a count of 1. Later alerts
                // with that text reuse the stored builder and id.
                if (!AlertList.TryGetValue(message, out alertNotification))
                {
                    NotificationCounter++;

                    builder.SetSmallIcon(iconId);
                    builder.SetNumber(1);
                    builder.SetContentText(message);
                    if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                    {
                        builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                    }

                    alertNotification = new AlleriaAlertNotification(NotificationCounter, builder);
                    AlertList.Add(message, alertNotification);
                }
                else
                {
                    // Builds a throwaway notification to read the current badge number, then sets
                    // it one higher, so repeats go 1, 2, 3 and so on.
                    alertNotification.NotificationBuilder.SetNumber(alertNotification.NotificationBuilder.Build().Number + 1);
                    if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                    {
                        alertNotification.NotificationBuilder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                    }
                    else
                    {
                        // The stored builder keeps the sound from earlier posts, so it is cleared
                        // explicitly when now is outside the sound window.
                        alertNotification.NotificationBuilder.SetSound(default(global::Android.Net.Uri));
                    }
                }
            }

            // Set the intent that will fire when the user taps the notification.
            var intent = new Intent(Application.Context, activityToRun);
            // NewTask is needed because the activity is started from the application context
            // rather than an activity. SingleTop with ClearTop reuses an existing instance of the
            // target activity instead of stacking a new one.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.ClearTop);
            intent.PutExtra("Source", "Alert");
            // Every alert uses request code 0 with UpdateCurrent, so all alerts share one
            // PendingIntent whose extras are refreshed on each post. Immutable satisfies the
            // mutability flag that newer Android versions require.
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            alertNotification.NotificationBuilder.SetContentIntent(pendingIntent);

            var notification = alertNotification.NotificationBuilder.Build();
            // AutoCancel removes the notification when the user taps it.
            notification.Flags |= NotificationFlags.AutoCancel;

            // Posting with an id that is already shown replaces that notification, which is how a
            // repeated text updates its count in place.
            NotificationManager.Notify(alertNotification.NotificationId, notification);

            if (onlyShowOne)
            {
                SingleAlert = alertNotification;
            }
            else
            {
                AlertList[message] = alertNotification;
            }

            return alertNotification.NotificationId;
        }

        /// <summary>
        /// Works like the single-text overload but also sets a title. Grouping is keyed on
        /// messageText alone, so alerts that share text but differ in title update one entry, and
        /// that entry keeps the title it was first built with.
        /// </summary>
        public int DisplayAlert(string applicationName, int iconId, String messageTitle, String messageText, Type activityToRun, DateTime soundOffTime, DateTime soundOnTime, bool onlyShowOne)
        {
            if (NotificationManager == null)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(messageTitle))
            {
                messageTitle = string.Empty;
            }
            if (string.IsNullOrEmpty(messageText))
            {
                messageText = string.Empty;
            }

            AlleriaAlertNotification alertNotification;

            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, DefaultChannelId);
            var currTime = CommonLogic.Fixed(DateTime.Now);

            if (onlyShowOne)
            {
                if (SingleAlert != null)
                {
                    NotificationManager.Cancel(SingleAlert.NotificationId);
                    SingleAlert = null;
                }

                NotificationCounter++;

                builder.SetSmallIcon(iconId);
                builder.SetContentTitle(messageTitle);
                builder.SetContentText(messageText);
                if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                {
                    builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                }

                alertNotification = new AlleriaAlertNotification(NotificationCounter, builder);
                SingleAlert = alertNotification;
            }
            else
            {
                // The lookup uses only the text, not the title.
                if (!AlertList.TryGetValue(messageText, out alertNotification))
                {
                    NotificationCounter++;

                    builder.SetSmallIcon(iconId);
                    builder.SetNumber(1);
                    builder.SetContentTitle(messageTitle);
                    builder.SetContentText(messageText);
                    if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                    {
                        builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                    }

                    alertNotification = new AlleriaAlertNotification(NotificationCounter, builder);
                    AlertList.Add(messageText, alertNotification);
                }
                else
                {
                    alertNotification.NotificationBuilder.SetNumber(alertNotification.NotificationBuilder.Build().Number + 1);
                    if (!(currTime.TimeOfDay >= soundOffTime.TimeOfDay) && !(currTime.TimeOfDay < soundOnTime.TimeOfDay))
                    {
                        alertNotification.NotificationBuilder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                    }
                    else
                    {
                        alertNotification.NotificationBuilder.SetSound(default(global::Android.Net.Uri));
                    }
                }
            }

            // Set the intent that will fire when the user taps the notification.
            var intent = new Intent(Application.Context, activityToRun);
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.ClearTop);
            intent.PutExtra("Source", "Alert");            
            PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            alertNotification.NotificationBuilder.SetContentIntent(pendingIntent);

            var notification = alertNotification.NotificationBuilder.Build();
            notification.Flags |= NotificationFlags.AutoCancel;

            NotificationManager.Notify(alertNotification.NotificationId, notification);

            if (onlyShowOne)
            {
                SingleAlert = alertNotification;
            }
            else
            {
                AlertList[messageText] = alertNotification;
            }

            return alertNotification.NotificationId;
        }

        /// <summary>
        /// Resolves the string resource and posts it through the string overload.
        /// </summary>
        public int Display(string applicationName, int iconId, int messageId, bool playSound = false)
        {
            string myMessage = Application.Context.GetText(messageId);
            return Display(applicationName, iconId, myMessage, playSound);
        }

        /// <summary>
        /// Posts an untracked notification under a fresh counter id and returns that id for use
        /// with Hide. It is not stored in AlertList or SingleAlert. A null message shows an empty
        /// ticker.
        /// </summary>
        public int Display(string applicationName, int iconId, string message, bool playSound = false)
        {
            if (NotificationManager == null)
            {
                return 0;
            }

            NotificationCompat.Builder builder = new NotificationCompat.Builder(Application.Context, DefaultChannelId);
            builder
                .SetSmallIcon(iconId)
                .SetTicker(message ?? "");

            var intent = new Intent();
            if (playSound)
            {
                // Auto-cancel and the default sound are applied only when playSound is true.
                builder.SetAutoCancel(true)
                    .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));

            }
            // The intent names no target, so tapping the notification starts no specific activity.
            PendingIntent contentIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.Immutable);

            NotificationCounter++;

            builder
                .SetContentTitle(applicationName)
                .SetContentText(message)
                .SetContentIntent(contentIntent);

            NotificationManager.Notify(NotificationCounter, builder.Build());
            return NotificationCounter;
        }

        /// <summary>
        /// Cancels the alert shown for this text but keeps its dictionary entry. A later
        /// DisplayAlert with the same text therefore reuses the id and continues the count.
        /// </summary>
        public void HideAlert(string notificationText)
        {
            AlleriaAlertNotification alertNotification;

            if (NotificationManager == null || AlertList == null || !AlertList.TryGetValue(notificationText, out alertNotification))
            {
                return;
            }

            NotificationManager.Cancel(alertNotification.NotificationId);
        }

        /// <summary>
        /// Forgets the entry without cancelling the visible notification. The next alert with this
        /// text gets a new id and a count of 1, and the old notification stays up under its old id.
        /// </summary>
        public void RemoveAlert(string notificationText)
        {
            if (AlertList == null)
            {
                return;
            }

            AlertList.Remove(notificationText);
        }

        public void Hide(int notificationId)
        {
            if (NotificationManager == null)
            {
                return;
            }

            NotificationManager.Cancel(notificationId);
        }

        /// <summary>
        /// Cancels every id from 0 through the counter, which covers ids from both Display and
        /// DisplayAlert. It then clears AlertList so counts restart, but it leaves SingleAlert and
        /// the counter unchanged.
        /// </summary>
        public void HideAll()
        {
            if (NotificationManager == null)
            {
                return;
            }

            for (int iLoop = 0; iLoop <= NotificationCounter; iLoop++)
            {
                NotificationManager.Cancel(iLoop);
            }

            AlertList = new Android.Runtime.JavaDictionary<string, AlleriaAlertNotification>();
        }

        #endregion




        #region For Android 8 (minimum of 26).


        public void CreateNotificationChannel(string channelId, string channelName, NotificationImportance importance)
        {
            var channel = new NotificationChannel(channelId, channelName, importance);
            // Private visibility shows the notification on a secure lock screen but hides its
            // content.
            channel.LockscreenVisibility = NotificationVisibility.Private;
            NotificationManager.CreateNotificationChannel(channel);
        }


        /// <summary>
        /// Builds a notification for the given context and channel without posting it or drawing an
        /// id from the counter. The text comes from the string resource textId.
        /// </summary>
        public Notification CreateNotification(Context context, string channelId, bool ongoing, int iconResourceId, int priority, int textId)
        {
            var compatNotification = new NotificationCompat.Builder(context, channelId);

            return compatNotification.SetOngoing(ongoing)
                .SetSmallIcon(iconResourceId)
                .SetPriority(priority)
                .SetContentText(context.GetString(textId))
                .Build();
        }

        #endregion



    }




    /// <summary>
    /// Wraps any managed object in a Java.Lang.Object so it can be passed where a Java object is
    /// required. The wrapped value is exposed through Instance.
    /// </summary>
    class JavaHolder : Java.Lang.Object
    {
        public readonly object Instance;

        public JavaHolder(object instance)
        {
            Instance = instance;
        }
    }
}
