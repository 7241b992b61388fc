/*
 * Main tabbed screen after login: a ViewPager of fragments supplied by MainFragmentAdapter, which
 * this activity keeps informed of task progress, page focus and tab availability. On create it
 * closes excursions left open after a crash and may start a full sync. On resume it checks for an
 * auto-logout, refreshes employee and login data, and runs any pending service commands on a
 * background task. Back presses go to the selected fragment first; if it agrees, the activity
 * either returns to the first tab or, from the first tab, clears the employee and leaves.
 * Completed child activities trigger a data sync keyed by their request code.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Preference;
using AndroidX.ViewPager.Widget;

using PellaTra.Db;
using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,          // Required to stop Activity being killed during processing and restarted (no this is not ideal, but it'll do for now)
              WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MainActivity : LocationActivity, ViewPager.IOnPageChangeListener, IFragmentAdapterCallback
    {
        /// <summary>
        /// Filled with a 1-based index, the count, the command name and its id, e.g. "Processing
        /// Command 2 of 5" for the second of five.
        /// </summary>
        private const string CommandStatusString = "Processing Command {0} of {1}\r\nName: {2}\r\nID: {3}";

        /// <summary>
        /// Passes true to LocationActivity, so locations are requested as single updates;
        /// LocationChanged below ignores them.
        /// </summary>
        public MainActivity() : base(true) { }

        private MainFragmentAdapter FragmentAdapter;
        private ViewPager ViewPager;
        /// <summary>
        /// Shared by ProcessCommands and OnTaskCompleted; while it is showing, a second command run
        /// is not started.
        /// </summary>
        private ProgressDialog PdCommands;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);

                // Without a logged-in employee there is nothing to show, so the activity closes
                // before building any views.
                if (AlleriaApplication.Employee == null)
                {
                    Finish();
                    return;
                }

                SetContentView(Resource.Layout.fragment_main);

                var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                AlleriaApplication.EnableTeam = sharedPreferences.GetBoolean("TeamUser", false);

                FragmentAdapter = new MainFragmentAdapter(SupportFragmentManager);
                ViewPager = FindViewById<ViewPager>(Resource.Id.viewPager);

                var brandingFlavour = "ETN";
                var brandingMainPanel = FindViewById<LinearLayout>(Resource.Id.BrandingMainPanel);
                // The result of ApplyProductFlavour picks the background: "ETN" selects the ETN
                // drawable, and any other value selects the EV one.
                if (SharedLogic.ApplyProductFlavour(brandingFlavour) == "ETN")
                {
                    brandingMainPanel.SetBackgroundResource(Resource.Drawable.background_etn);
                }
                else
                {
                    brandingMainPanel.SetBackgroundResource(Resource.Drawable.background_ev);
                }

                this.ViewPager.Adapter = this.FragmentAdapter;
                // Setting the limit to the page count keeps every page offscreen instead of
                // destroying fragments while paging.
                this.ViewPager.OffscreenPageLimit = this.FragmentAdapter.Count;

                // Recondition system after an application crash
                this.CheckForOrphanedExcursions();

                // A full sync runs only on a single-user device with a PIN above 0 and a pending
                // full-sync flag, and the flag is then cleared so it runs once.
                if (sharedPreferences.GetBoolean("SingleUser", false) && sharedPreferences.GetInt("SingleUserPin", 0) > 0 && AlleriaApplication.FullSyncRequired == true)
                {
                    this.SyncData(DataSyncFlags.All);

                    AlleriaApplication.FullSyncRequired = false;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnCreate", ex);
                throw;
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                if (AlleriaApplication.Employee == null)
                {
                    // Finish does not return from this method; the null checks below and in
                    // CheckForAutoLogout guard the remaining steps.
                    Finish();
                }

                this.CheckForAutoLogout();

                AlleriaApplication.RefreshEmployeeDetails();
                AlleriaApplication.RefreshLoginData();

                if (AlleriaApplication.Employee != null)
                {
                    // Tab availability is recomputed after the refresh so it reflects the current
                    // employee.
                    this.FragmentAdapter.DetermineSurveyTabStatus();
                    this.FragmentAdapter.DetermineAuditTabStatus();
                }

                var filter = new IntentFilter();
                filter.AddAction("android.net.conn.CONNECTIVITY_CHANGE");

                // Pending commands are run on every resume; ProcessCommands returns early if its
                // dialog is already showing.
                this.ProcessCommands();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnResume", ex);
                throw;
            }
        }

        public override void LocationChanged(Location location)
        {
        }

        public override void OnTaskStarted(TaskEnum taskEnum)
        {
            this.FragmentAdapter.FragmentOnTaskStarted(taskEnum);
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // After a sync, cached employee and login data are reloaded first, then the
                // command dialog is closed if showing and the tabs are re-evaluated before the
                // fragments are told.
                if (taskEnum == TaskEnum.DataSync)
                {
                    AlleriaApplication.RefreshEmployeeDetails();

                    AlleriaApplication.RefreshLoginData();

                    if (this.PdCommands != null && this.PdCommands.IsShowing)
                    {
                        this.PdCommands.Dismiss();
                    }

                    if (AlleriaApplication.Employee != null)
                    {
                        this.FragmentAdapter.DetermineSurveyTabStatus();
                        this.FragmentAdapter.DetermineAuditTabStatus();
                    }
                }

                this.FragmentAdapter.FragmentOnTaskCompleted(taskEnum, result);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnTaskCompleted", ex);
                throw;
            }
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    // Acts only when ShortPress is set; a long press clears it first, so the
                    // key-up that ends a long press does nothing more.
                    if (this.ShortPress)
                    {
                        var fragment = GetSelectedFragment(this.FragmentAdapter, this.ViewPager);
                        // The fragment decides whether the press reaches the activity; returning
                        // false keeps it inside the fragment.
                        if(fragment is IBackButtonCallback && ((IBackButtonCallback) fragment).OnShortBackPress())
                        {
                            if(this.ViewPager.CurrentItem == 0)
                            {
                                // On the first tab, back logs out by clearing employee details and
                                // all fragments before leaving with Canceled; on any other tab it
                                // jumps to the first tab.
                                AlleriaApplication.SetEmployeeDetails(null);
                                this.FragmentAdapter.RemoveAllFragments();
                                SetResult(Result.Canceled);
                                OnBackPressed();
                            }
                            else
                            {
                                this.ViewPager.CurrentItem = 0;
                            }
                        }
                    }

                    this.ShortPress = false;
                    // Back is always consumed here, so the base class never handles its key-up.
                    return true;
                }

                return base.OnKeyUp(keyCode, e);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnKeyUp", ex);
                throw;
            }
        }

        public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    this.ShortPress = false;

                    var fragment = GetSelectedFragment(this.FragmentAdapter, this.ViewPager);
                    // The fragment is told whether the first tab is active, then the same
                    // first-tab or go-to-first-tab choice as a short press follows.
                    if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnLongBackPress(this.ViewPager.CurrentItem == 0))
                    {
                        if (this.ViewPager.CurrentItem == 0)
                        {
                            // Quit completely
                            AlleriaApplication.SetEmployeeDetails(null);
                            this.FragmentAdapter.RemoveAllFragments();
                            SetResult(Result.Canceled);
                            OnBackPressed();
                        }
                        else
                        {
                            // Return to first tab
                            this.ViewPager.CurrentItem = 0;
                        }
                    }

                    return true;
                }
                else
                {
                    // Other keys are not handled on long press.
                    return false;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnKeyLongPress", ex);
                throw;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (requestCode == SharedLogic.RequestMap || requestCode == (int)AlleriaApplication.StartActivityRequestCodes.Status)
                {
                    if (data != null)
                    {
                        // Release the key event to the new activity
                        var keyEvent = data.GetParcelableExtra("KeyEvent") as KeyEvent;
                        // A KeyEvent returned from the map or status screen is replayed here as a
                        // long back press unless the first tab is already current.
                        if (this.ViewPager.CurrentItem != 0)
                        {
                            this.OnKeyLongPress(Keycode.Back, keyEvent);
                        }
                    }
                }

                // Cancelled results stop here, so only completed child activities trigger a sync.
                if (resultCode == Result.Canceled)
                {
                    return;
                }

                DataSyncFlags flag;
                // The request code is reused as the DataSyncFlags value passed to RequestSync.
                try { flag = (DataSyncFlags)requestCode; } catch { flag = DataSyncFlags.All; }
                this.RequestSync(flag);

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.OnActivityResult", ex);
                throw;
            }
        }

        public void OnPageScrollStateChanged(int p0)
        {
            // FragmentHandleFocus receives the scroll state together with the current page index.
            this.FragmentAdapter.FragmentHandleFocus(p0, this.ViewPager.CurrentItem);
        }

        public void OnPageScrolled(int p0, float p1, int p2)
        {  
        }

        public void OnPageSelected(int p0)
        {
        }

        private void CheckForAutoLogout()
        {
            if (AlleriaApplication.Employee == null)
            {
                return;
            }

            // This global switch skips the auto-logout check entirely.
            if (AlleriaApplication.DisableAutologoutCorrection)
            {
                return;
            }

            var autoLogoutTime = DbLogic.GetOpenAutoLogoutTime(AlleriaApplication.Employee.EmployeeId);
            if (autoLogoutTime == null)
            {
                return;
            }

            // An open auto-logout time for this employee starts AutoLogoutActivity, and its result
            // comes back through OnActivityResult.
            this.StartActivityForResult(typeof(AutoLogoutActivity), CommonLogic.ACTIVITY_RESULT_AUTO_LOGOUT);
        }

        void CheckForOrphanedExcursions()
        {
            // When the Excursion is started on the phone it is in draft state, when online we only close the excursion on timeoff, however when the app crashes while on excursion
            // this exceptional behavior needs recovery, however when off line timon will set timeoff for all open excursions, this tweaks the behavior a little
            var unfinishedExcursions = DbLogic.GetOpenExcursionsByEmployeeId(AlleriaApplication.Employee.EmployeeId);

            foreach (var unfinishedExcursion in unfinishedExcursions)
            {
                // Only excursions tied to a time other than the open one are closed; the excursion
                // of the currently open time is left running.
                if (unfinishedExcursion.TimeId != AlleriaApplication.LoginData.OpenTimeId)
                {
                    // This isn't connected to an open time, so can be safely shutdown
                    unfinishedExcursion.EndDate = unfinishedExcursion.StartDate; // 0 duration
                    // Marked unsynced so the zero-length closure is saved as a local change; the
                    // on-excursion flag is then cleared.
                    unfinishedExcursion.IsInSync = false;
                    DbLogic.SaveExcursion(unfinishedExcursion);
                    AlleriaApplication.LoginData.IsOnExcursion = false;
                }
            }
        }

        void ProcessCommands()
        {
            var commands = AlleriaApplication.PhoneCommands;
            // A null or empty command list means nothing runs and no dialog appears.
            if (commands != null && commands.Count > 0)
            {
                if (this.PdCommands != null && this.PdCommands.IsShowing)
                {
                    return;
                }

                this.PdCommands = new ProgressDialog(this);
                this.PdCommands.Indeterminate = true;
                this.PdCommands.SetMessage("Processing Service Commands");
                this.PdCommands.Show();

                // Commands run off the UI thread, and every dialog update is passed back through
                // RunOnUiThread.
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        for (var i = 0; i < commands.Count; i++)
                        {
                            var command = commands[i];

                            // Show some sort of alert as this can from a few seconds to a few minutes to complete.
                            var statusText = string.Format(CommandStatusString, i + 1, commands.Count, command.command, command.phonecommandid);
                            this.RunOnUiThread(() => this.PdCommands.SetMessage(statusText));

                            // hasrun is set only on success, so a failed command stays marked as
                            // not run in the list written back below.
                            if (CommandLogic.RunCommand(command) == true)
                            {
                                command.hasrun = true;
                            }
                        }

                        // The list with its hasrun flags is written back to
                        // AlleriaApplication.PhoneCommands and an UploadCommands sync is queued.
                        // The dialog is not closed here; OnTaskCompleted closes it when a DataSync
                        // task completes.
                        this.RunOnUiThread(() => this.PdCommands.SetMessage("Acknowledging Service Commands"));

                        // Acknowledge the server that the command was received and hopefully executed.
                        AlleriaApplication.PhoneCommands = commands;

                        // Get server to create and notify for an incremental update
                        TaskQueue.Instance.Queue(new DataSyncTask(DataSyncFlags.UploadCommands));
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "MainActivity.ProcessCommands.Task", ex);
                        // On failure the dialog is closed before rethrowing, because no sync is
                        // queued to close it.
                        this.RunOnUiThread(() => this.PdCommands.Dismiss());
                        throw;
                    }
                });
            }
        }

        public bool SelectFragmentType(Type typeToSelect)
        {
            // The first fragment definition of exactly this type is selected with a smooth scroll;
            // no match leaves the page unchanged and returns false.
            var selectedFragment = this.FragmentAdapter.FragmentDefs.FirstOrDefault(x => x.Type == typeToSelect);
            if (selectedFragment != null)
            {
                this.ViewPager.SetCurrentItem(this.FragmentAdapter.FragmentDefs.IndexOf(selectedFragment), true);
                return true;
            }

            return false;
        }
    }
}
