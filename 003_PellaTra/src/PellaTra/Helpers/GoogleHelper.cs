/*
 * Keeps the push sender-to-server flag beside the registration id in the default preferences. A
 * newly stored id always resets the flag, so the server is told again. IsGoogleMapsInstalled is a
 * separate package check.
 */
using System;
using Android.Content;
using Android.Gms.Gcm;
using AndroidX.Preference;

namespace PellaTra.Helpers
{
    // The push registration id is asked of the push service once and kept, with whether the server has it, in the preferences
    public class GoogleHelper
    {
        private const string KeyRegistrationId = "GcmRegistrationId";
        private const string KeySentToServer = "GcmSentToServer";
        private const string GoogleMapsPackage = "com.google.android.apps.maps";

        private readonly Context Context;

        public GoogleHelper(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Fetched on each use, so values stored by other code are seen.
        /// </summary>
        private ISharedPreferences Preferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        /// <summary>
        /// Calls Register synchronously and stores the result only when no id is stored yet.
        /// onRegistered runs on both paths, but not if Register throws.
        /// </summary>
        public void RegisterGcm(string senderId, Action onRegistered)
        {
            if (string.IsNullOrEmpty(GetRegistrationId()))
            {
                // Commit writes the preferences before returning, so an id read straight
                // afterwards already sees the new value.
                Preferences.Edit()
                    .PutString(KeyRegistrationId, GoogleCloudMessaging.GetInstance(Context).Register(senderId))
                    .PutBoolean(KeySentToServer, false)
                    .Commit();
            }

            onRegistered?.Invoke();
        }

        public string GetRegistrationId()
        {
            // Null when no id has been stored.
            return Preferences.GetString(KeyRegistrationId, null);
        }

        public bool IsSentToServer()
        {
            return Preferences.GetBoolean(KeySentToServer, false);
        }

        public void MarkAsSentToServer()
        {
            Preferences.Edit().PutBoolean(KeySentToServer, true).Commit();
        }

        public bool IsGoogleMapsInstalled
        {
            get
            {
                try
                {
                    // GetPackageInfo throws a Java exception for a package that is not installed,
                    // which the catch turns into false.
                    return Context.PackageManager.GetPackageInfo(GoogleMapsPackage, 0) != null;
                }
                catch (Java.Lang.Exception)
                {
                    return false;
                }
            }
        }
    }
}
