/*
 * Tracks online state and keeps at most one offline notification for each instance. Check reads
 * the active network and shows or hides the notification. SetOffline and HideOffline both lock the
 * instance, so concurrent checks cannot show two notifications or hide one twice.
 * IsConnectedToWifi reads the same network info but leaves the notification alone.
 */
using Android.App;
using Android.Content;
using Android.Net;

namespace PellaTra.Helpers
{
    // Tells whether the phone is online; a notification says so while it is offline
    public class ConnectivityHelper
    {
        private const string OfflineMessage = "Offline: data will be sent when connected";

        private readonly string ApplicationName;
        /// <summary>
        /// The id of the notification shown; 0 means none is being tracked.
        /// </summary>
        private int OfflineNotificationId;

        public ConnectivityHelper(string appName)
        {
            ApplicationName = appName;
        }

        /// <summary>
        /// Returns true only when there is an active network and it reports itself connected.
        /// </summary>
        public bool Check()
        {
            var networkInfo = GetConnectivityManager(Application.Context).ActiveNetworkInfo;
            // ActiveNetworkInfo is null when there is no active network, which counts as offline.
            var isOnline = networkInfo != null && networkInfo.IsConnected;

            if (isOnline)
            {
                HideOffline();
            }
            else
            {
                SetOffline();
            }

            return isOnline;
        }

        /// <summary>
        /// Public so callers can mark the phone offline without a check; repeat calls keep the
        /// first notification and show no new one.
        /// </summary>
        public void SetOffline()
        {
            lock (this)
            {
                if (OfflineNotificationId == 0)
                {
                    OfflineNotificationId = AlleriaNotifyManager.Instance.Display(ApplicationName, Android.Resource.Drawable.IcDialogInfo, OfflineMessage);
                }
            }
        }

        /// <summary>
        /// Hides the notification and resets the id to 0, so the next SetOffline shows a fresh one.
        /// </summary>
        private void HideOffline()
        {
            lock (this)
            {
                if (OfflineNotificationId != 0)
                {
                    AlleriaNotifyManager.Instance.Hide(OfflineNotificationId);
                    OfflineNotificationId = 0;
                }
            }
        }

        /// <summary>
        /// Uses the given context rather than Application.Context, and returns false for connected
        /// non-Wi-Fi networks.
        /// </summary>
        public bool IsConnectedToWifi(Context context)
        {
            var networkInfo = GetConnectivityManager(context).ActiveNetworkInfo;
            return networkInfo != null && networkInfo.IsConnected && networkInfo.Type == ConnectivityType.Wifi;
        }

        private static ConnectivityManager GetConnectivityManager(Context context)
        {
            return (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
        }
    }
}
