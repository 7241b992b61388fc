/*
 * Serves as the PIN login screen and as the place where full data syncs run before anyone logs in.
 * OnResume either forwards straight to MainActivity when an employee is already set, or clears the
 * PIN field and runs a pending full sync. HideControls and ShowControls swap the OK button for a
 * progress bar and detach or attach the keyboard Go action, following the sync start and
 * completion callbacks. Login checks the PIN on a background task and opens MainActivity for a
 * matching active employee. Leaving the screen or returning from MainActivity cancels a running
 * sync, and Back shuts the application down when no sync is running.
 */
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Threading.Tasks;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class PinActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // Create your application here
                SetContentView(Resource.Layout.frmpin);
                // Set background image
                string productFlavour = "ETN";
                Android.Widget.LinearLayout frameLayoutMain = FindViewById<Android.Widget.LinearLayout>(Resource.Id.frameLayoutMain);
                // The plain gradient is used when ApplyProductFlavour returns the string it was
                // given unchanged. Any other result selects the blue gradient.
                if (SharedLogic.ApplyProductFlavour(productFlavour) == productFlavour)
                {
                    frameLayoutMain.SetBackgroundResource(Resource.Drawable.BackgroundGradient);
                }
                else
                {
                    frameLayoutMain.SetBackgroundResource(Resource.Drawable.BackgroundGradientBlue);
                }

                var btnOK = FindViewById<Button>(Resource.Id.buttonOk);
                btnOK.Click += BtnOk_Click;
                var txtAppName = FindViewById<TextView>(Resource.Id.textAppName);
                var txtVersion = FindViewById<TextView>(Resource.Id.textVersion);
                txtAppName.Text = AlleriaApplication.ApplicationName;
                txtVersion.Text = "version " + CommonLogic.GetVersionName();
                var txtUrl = FindViewById<TextView>(Resource.Id.txtUrl);
                // If no Url preference is stored, the value is an empty string, which hides the
                // URL label.
                string currentUrl = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(this).GetString("Url", "");
                // if url contains strings like :81, ETStaging etc then display URL text
                if (currentUrl.Contains(":81") || currentUrl.ToLower().Contains("etstaging"))
                    txtUrl.Visibility = ViewStates.Visible;
                else
                    txtUrl.Visibility = ViewStates.Gone;

                var imgBtnMainMenu = FindViewById<ImageButton>(Resource.Id.imgButtonMainMenu);
                imgBtnMainMenu.Click += (object s, EventArgs e) =>
                {
                    this.OpenOptionsMenu();
                };
                // Controls start hidden. OnResume decides whether to show them or keep them hidden
                // for a sync.
                HideControls();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "PinActivity.OnCreate", ex);
                throw;
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // An employee still set means a login is already active, so the PIN step is
                // skipped.
                if (AlleriaApplication.Employee != null)
                {
                    StartActivityForResult(typeof(MainActivity), 0);
                }
                else
                {
                    var editText = FindViewById<EditText>(Resource.Id.editTxtPin);
                    editText.Text = "";
                    if (AlleriaApplication.FullSyncRequired)
                    {
                        // The flag is cleared right after SyncData is called, so a later resume
                        // shows the controls instead of syncing again. OnTaskCompleted shows them
                        // once the sync ends.
                        SyncData(DataSyncFlags.All);
                        AlleriaApplication.FullSyncRequired = false;
                        HideControls();
                    } 
                    else
                        ShowControls();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "PinActivity.OnResume", ex);
                throw;
            }
        }

        /// <summary>
        /// Coming back to a stopped activity re-enables login. OnResume runs afterwards and may
        /// still hide the controls for a full sync.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            ShowControls();
        }

        protected override void OnPause()
        {
            // Leaving the screen drops the keep-screen-on flag and cancels any sync in progress.
            UnsetKeepScreenOn();
            if (IsSyncing)
            {
                CancelSyncData();
            }
            base.OnPause();
        }

        private void EditTxtPin_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            try
            {
                if (e.ActionId == ImeAction.Go)
                {
                    Login();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "PinActivity.PinText_EditorAction", ex);
                throw;
            }

        }

        protected override void OnDestroy()
        {
            // Same cleanup as OnPause, run when the activity is destroyed.
            UnsetKeepScreenOn();
            if (IsSyncing)
            {
                CancelSyncData();
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            // While a sync runs, Back only cancels it and the screen stays. Otherwise Back shuts
            // the application down: notifications are hidden, queued tasks cancelled, database
            // connections closed and the application closed, and then the activity finishes.
            UnsetKeepScreenOn();
            if (IsSyncing)
            {
                // Request cancel the if sync
                CancelSyncData();
            }
            else
            {
                // Hide all toasts
                AlleriaNotifyManager.Instance.HideAll();
                TaskQueue.Instance.CancelAll();
                DbLogic.CloseAllConnections(true);
                AlleriaApplication.Close();
                Finish();
            }
        }

        #region Menu Options
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The third argument orders the five items 1 to 5, and the ids come from
                // MenuMainEnum.
                IMenuItem menuItem = menu.Add(0, (int)MenuMainEnum.Refresh, 1, Resource.String.general_menu_syncnow);
                menuItem.SetIcon(Android.Resource.Drawable.IcMenuRotate);
                menuItem = menu.Add(0, (int)MenuMainEnum.Stop, 2, Resource.String.general_menu_cancelsync);
                menuItem.SetIcon(Android.Resource.Drawable.IcMenuCloseClearCancel);
                menuItem = menu.Add(0, (int)MenuMainEnum.PhoneHelpdesk, 3, Resource.String.general_menu_callhelpdesk);
                menuItem.SetIcon(Android.Resource.Drawable.IcMenuCall);
                // Effects monitor #17
                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    // The helpdesk item stays in the menu but is disabled when no helpdesk number
                    // is known.
                    menuItem.SetEnabled(false);
                }
                menuItem = menu.Add(0, (int)MenuMainEnum.ViewLogs, 4, Resource.String.general_menu_viewlogs);
                menuItem.SetIcon(Android.Resource.Drawable.IcMenuInfoDetails);
                menuItem = menu.Add(0, (int)MenuMainEnum.Settings, 5, Resource.String.general_menu_settings);
                menuItem.SetIcon(Android.Resource.Drawable.IcMenuHelp);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "PinActivity.OnCreateOptionsMenu", ex);
                throw;
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // While a sync runs, only the Stop item is visible. Otherwise every item except Stop
            // is visible.
            for (int i = 0; i < menu.Size(); i++)
            {
                var menuItem = menu.GetItem(i);
                if (menuItem.ItemId == (int)MenuMainEnum.Stop)
                {
                    menuItem.SetVisible(IsSyncing);
                }
                else
                {
                    menuItem.SetVisible(!IsSyncing);
                }
            }
            return base.OnPrepareOptionsMenu(menu);
        }

        public override void OnTaskStarted(TaskEnum taskEnum)
        {
            // A data sync keeps the screen on and blocks login until OnTaskCompleted restores
            // both. Other task types are ignored.
            if (taskEnum == TaskEnum.DataSync)
            {
                SetKeepScreenOn();
                HideControls();
            }
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            if (taskEnum == TaskEnum.DataSync)
            {
                UnsetKeepScreenOn();
                ShowControls();
            }
        }

        #endregion

        /// <summary>
        /// Swaps the OK button for the sync progress bar and detaches the Go action, so neither the
        /// button nor the keyboard can start a login during a sync. The PIN field keeps focus.
        /// </summary>
        private void HideControls()
        {
            var button = FindViewById<Button>(Resource.Id.buttonOk);
            var progress = FindViewById<ProgressBar>(Resource.Id.progressBarSync);
            var txtPin = FindViewById<EditText>(Resource.Id.editTxtPin);
            // Remove then "done" handler before disabling
            txtPin.EditorAction -= EditTxtPin_EditorAction;
            txtPin.RequestFocus();
            button.Visibility = ViewStates.Gone;
            progress.Visibility = ViewStates.Visible;
        }

        private void ShowControls()
        {
            var button = FindViewById<Button>(Resource.Id.buttonOk);
            var progress = FindViewById<ProgressBar>(Resource.Id.progressBarSync);
            var txtPin = FindViewById<EditText>(Resource.Id.editTxtPin);
            // Detaching first stops the handler from being attached twice when ShowControls runs
            // more than once, since OnRestart and OnResume can both call it.
            txtPin.EditorAction -= EditTxtPin_EditorAction;
            txtPin.EditorAction += EditTxtPin_EditorAction;
            txtPin.RequestFocus();
            button.Visibility = ViewStates.Visible;
            progress.Visibility = ViewStates.Gone;
            //EASA-569 Done here as well because of disabling buttons everywhere
            button.Enabled = true;
        }

        private void BtnOk_Click(object sender, System.EventArgs e)
        {
            try
            {

                Login();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "PinActivity.BtnOk_Click", ex);
                throw;
            }
        }

        /// <summary>
        /// The PIN is read on the UI thread before the task starts. The check runs in the
        /// background, and it touches views only through RunOnUiThread.
        /// </summary>
        private void Login()
        {
            // Anonymous syntax
            var controlValue = FindViewById<EditText>(Resource.Id.editTxtPin);
            string pin = controlValue.Text;
            Task.Factory.StartNew(() =>
            {
                string errorText = string.Empty;
                int pinNo;
                // Non-numeric input such as "12a4" gets the not-found error, the same as an
                // unknown PIN. Numeric text such as "0042" parses to 42 before the lookup.
                if (int.TryParse(pin, out pinNo))
                {
                    // Pin numeric
                    var employee = DbLogic.GetEmployeeByPin(pinNo);
                    if (employee != null)
                    {
                        // An inactive employee gets the locked-out error instead of logging in.
                        if (employee.IsActive)
                        {
                            // EASA-1173
                            var sharedPref = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                            // In single-user mode the first successful PIN is remembered. A stored
                            // 0 means none has been saved yet, and a PIN that is already stored is
                            // never overwritten here.
                            if (sharedPref.GetBoolean("SingleUser", false) && sharedPref.GetInt("SingleUserPin", 0) == 0)
                            {
                                sharedPref.Edit().PutInt("SingleUserPin", employee.PinNo).Commit();
                            }
                            // Hide the OK button
                            this.RunOnUiThread(() =>
                            {
                                var btnLogin = this.FindViewById<Button>(Resource.Id.buttonOk);
                                btnLogin.Visibility = ViewStates.Invisible;
                            });

                            // Set the employee
                            AlleriaApplication.SetEmployeeDetails(employee);
                            // Refresh logged in status
                            AlleriaApplication.RefreshLoginData();

                            // Load next page
                            var intent = new Android.Content.Intent(this, typeof(MainActivity));
                            this.StartActivityForResult(intent, 0);
                        }
                        else
                        {
                            errorText = this.GetText(Resource.String.pin_error_lockedout);
                        }
                    }
                    else
                    {
                        errorText = this.GetText(Resource.String.pin_error_notfound);
                    }
                }
                else
                {
                    errorText = this.GetText(Resource.String.pin_error_notfound);
                }
                // On any failure the PIN field is cleared and the error is shown on it, on the UI
                // thread.
                if (errorText != string.Empty)
                {
                    this.RunOnUiThread(() =>
                    {
                        this.FindViewById<EditText>(Resource.Id.editTxtPin).Text = "";
                        this.FindViewById<EditText>(Resource.Id.editTxtPin).Error = errorText;
                    });

                }
            });

        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            // Returning from MainActivity, or from any activity started here for a result, cancels
            // a running sync.
            if (IsSyncing)
            {
                CancelSyncData();
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Keeps the display awake during a sync. OnPause, OnDestroy, OnBackPressed and the
        /// sync-completion callback clear it again.
        /// </summary>
        private void SetKeepScreenOn()
        {
            this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        }
        private void UnsetKeepScreenOn()
        {
            this.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        }
    }
}
