/*
 * Launcher that shows the startup view and first makes sure all runtime permissions are granted,
 * asking again until they are. CompleteApplicationLaunch then resets shared settings, initialises
 * AlleriaApplication and prepares the photo directory. Next it routes to full setup, to
 * registration verification, or to the main flow. When those setup activities return,
 * OnActivityResult repeats the same routing. BeginMainApplication queues version and
 * push-registration tasks, prunes old database rows, then opens MainActivity directly for an
 * active single-user employee, or PinActivity otherwise.
 */
using System;
using System.Linq;

using Android.App;
using Android.Runtime;
using Android.Content;
using Android.OS;
using Android.Content.PM;

using PellaTra.Logic;
using zalbeRex.Interfaces;
using AndroidX.Core.App;

namespace PellaTra.Activities
{
    /// <summary>
    /// Main launcher activity.
    /// </summary>
    /// <remarks>
    /// <list type="normal">
    /// <listheader>Part of internal flow:</listheader>
    /// <item>Display splash screen.</item>
    /// <item>Initialise internal PellaTra.Logic.AlleriaApplication instance.</item>
    /// <item>Check configuration and setup (or registration verification)
    /// if necessary (including Google Play Services).</item>
    /// <item>Launches main activity of the app.</item>
    /// </list>
    /// </remarks>
    [Activity(Label = "@string/ApplicationName", MainLauncher = true, Icon = "@drawable/Android", Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class StartupActivity : BaseActivity, ActivityCompat.IOnRequestPermissionsResultCallback
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.StartupView);

                DbLogic.GetAppLogCount();

                // Request permissions (internet and location) - caters for Android 6.0 and above.
                bool bHavePermissionsAll = Helpers.PermissionsHelper.GetAllPermissions(this, ApplicationContext, Window.DecorView);
                // If any permission is still missing, launch continues in
                // OnRequestPermissionsResult instead.
                if (bHavePermissionsAll)
                {
                    CompleteApplicationLaunch();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StartupActivity.OnCreate", ex);
                throw;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the request for all permissions is handled; results for other request codes are
            // ignored.
            if (requestCode == (int)Enums.PermissionRequest.All)
            {
                // A single Denied entry blocks launch. An empty results array has no Denied entry
                // and so counts as granted.
                bool bHavePermissions = !grantResults.Any(x => x == Permission.Denied);
                if (!bHavePermissions)
                {
                    // Permission denied.
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle(Resource.String.PermissionDeniedTitle);
                    alert.SetMessage(Resource.String.PermissionDeniedMessage);
                    // Tapping OK asks for the permissions again, which leads back here; launch
                    // cannot continue until every permission is granted.
                    alert.SetPositiveButton(Resource.String.Ok, (senderAlert, args) =>
                    {
                        alert.Dispose();
                        Helpers.PermissionsHelper.GetAllPermissions(this, ApplicationContext, Window.DecorView);
                    });
                    alert.Show();
                }
                else
                {
                    CompleteApplicationLaunch();
                }
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Both setup activities are started with request code 0, so any returning result
                // is handled by re-checking the setup state rather than the code.
                if (!AlleriaApplication.IsSetup())
                {
                    // The flag is cleared first so a later return from setup does not send the
                    // user back again.
                    if (AlleriaApplication.CancelledRegistrationVerification)
                    {
                        AlleriaApplication.CancelledRegistrationVerification = false; // Reset

                        // User cancelled from registration verification, go back to settings for 
                        // registration process (full settings activity).
                        StartSettingsActivity();
                    }
                    else
                    {
                        // Setup was left without being completed, so the launcher closes.
                        Finish();
                    }
                }
                else if (AlleriaApplication.IsAwaitingVerification())
                {
                    // Setup is done but registration still needs verifying, so the verification
                    // screen is shown again.
                    StartSettingsVerificationActivity();
                }
                else
                {
                    BeginMainApplication();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StartupActivity.OnActivityResult", ex);
                throw;
            }
        }

        private void StartSettingsActivity()
        {
            StartActivityForResult(typeof(SetupActivity), 0);
        }

        private void StartSettingsVerificationActivity()
        {
            StartActivityForResult(typeof(SetupRegisterVerifyActivity), 0);
        }

        private void BeginMainApplication()
        {
            try
            {
                // Setup GCM registration.
                AlleriaApplication.GoogleHelper.RegisterGcm("YOUR_GCM_SENDER_ID", delegate
                {
                    // The send-registration task is queued only when the registration callback
                    // runs.
                    Tasks.TaskQueue.Instance.Queue(new Tasks.SendGcmRegTask());
                });

                // Send app version upon successful start.
                Tasks.TaskQueue.Instance.Queue(new Tasks.SendVersionInfoTask());

                // Perform any db maint.
                DbLogic.DeleteOldTime();
                DbLogic.DeleteOldTimeX();
                DbLogic.DeleteOldNfcTag(); // ISSUE 1845. 

                // Determine what to do depending on the single user switch.
                Android.Content.ISharedPreferences sharedPrefs = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                // SingleUser and SingleUserPin are the values kept by SettingsActivity.
                bool bIsSingleUser = sharedPrefs.GetBoolean("SingleUser", false);
                if (bIsSingleUser)
                {
                    int singleUserPin = sharedPrefs.GetInt("SingleUserPin", 0);
                    // A PIN of 0 means none was stored, so the normal PIN screen is used.
                    if (singleUserPin > 0)
                    {
                        Db.Employee employee = DbLogic.GetEmployeeByPin(singleUserPin);
                        // A missing or inactive employee also falls through to PinActivity.
                        if (employee != null && employee.IsActive)
                        {
                            AlleriaApplication.SetEmployeeDetails(employee);
                            // Login data is refreshed after the employee is set, so it reflects
                            // that employee.
                            AlleriaApplication.RefreshLoginData();

                            StartActivity(typeof(MainActivity));
                            Finish();
                            // Returns so that PinActivity is not started as well.
                            return;
                        }
                    }
                }

                // Start the pin activity.
                StartActivity(typeof(PinActivity));
                Finish();
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this exception is logged but not rethrown, so the
                // launcher stays open without moving on.
                SharedLogic.LogException(AlleriaApplication.Employee, "StartupActivity.BeginMainApplication", ex);
            }
        }

        /// <summary>
        /// Initialises the shared container and maps ICompanySetting to CompanySettingLogic, so
        /// code that resolves that interface gets this class.
        /// </summary>
        private void RegisterContainer()
        {
            // Initialize the components in the shared project.
            zalbeRex.AppShared.Initialize();

            // Register the 'CompanySettingLogic' class with 'ICompanySetting' interface.
            zalbeRex.AppShared.Container.RegisterType<ICompanySetting, CompanySettingLogic>();
        }

        private void CompleteApplicationLaunch()
        {
            try
            {
                // Clear any previous shared settings.
                SharedLogic.Clear();

                // Check the ALLERIA application details to see if startup requirements are complete.
                AlleriaApplication.Initialise();
                AlleriaApplication.FullSyncRequired = true; // Also reset when the background sync occurs. 

                // Check for photo dir and make if necessary.
                PhotoLogic.CreatePhotosDirectory(this);

                // Delete any orphaned photos.                
                PhotoLogic.DeleteOrphanedPhotos(this);

                // This is the same three-way routing as in OnActivityResult, which repeats it when
                // the started setup activity returns.
                if (!AlleriaApplication.IsSetup())
                {
                    // Configure the application.
                    StartSettingsActivity();
                }
                else if (AlleriaApplication.IsAwaitingVerification())
                {
                    StartSettingsVerificationActivity();
                }
                else
                {
                    BeginMainApplication();
                }

                // StartActivity calls above only queue the next activity, so the container is
                // registered before that activity is created.
                RegisterContainer();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StartupActivity.CompleteApplicationLaunch", ex);
                throw;
            }
        }
    }
}
