/*
 * Shows the user preferences from the UserPreferences XML. When the SingleUser switch changes, it
 * stores the PIN that StartupActivity uses to skip the PIN screen: 0 when the switch is turned
 * off, or the current employee's PIN when it is turned on.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using PellaTra.Logic;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SettingsActivity : PreferenceActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // The theme is applied before base.OnCreate so the preference screen is created
                // with it.
                SetTheme(Android.Resource.Style.ThemeLightNoTitleBar);

                base.OnCreate(bundle);

                AddPreferencesFromResource(Resource.Xml.UserPreferences);

                Preference singleUserMode = FindPreference("SingleUser");
                singleUserMode.PreferenceChange += SingleUserPref_PreferenceChange;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SettingsActivity.OnCreate", ex);
                throw ex;
            }
        }

        private void SingleUserPref_PreferenceChange(object sender, Android.Preferences.Preference.PreferenceChangeEventArgs e)
        {
            // NewValue arrives as an object, so it is converted to bool to find the switch's new
            // state.
            if (!Convert.ToBoolean(e.NewValue)) // Disabling single user mode.
            {
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("SingleUserPin", 0).Commit();
            }
            else
            {
                // With no current employee this stores 0, which BeginMainApplication treats as no
                // single user because it requires a PIN above zero.
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("SingleUserPin", AlleriaApplication.Employee?.PinNo ?? 0).Commit();
            }
        }

    }
}
