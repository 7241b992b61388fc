/*
 * Shared base for the app's activities: removes the title bar, turns off start and finish
 * transition animations, and receives task and connectivity broadcasts while in the foreground.
 * The receiver is created in OnCreate, registered in OnResume and unregistered in OnPause, so task
 * start, completion and cancel broadcasts reach the virtual OnTaskStarted and OnTaskCompleted
 * hooks only between those calls. OnResume can also log in a configured single user and jump
 * straight to MainActivity. Options-menu items open activities, send broadcasts or queue
 * DataSyncTask work on TaskQueue, and the IParentCallback methods let hosted fragments request
 * syncs, toasts, results and the options menu.
 */
#region using

using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using PreferenceManager = AndroidX.Preference.PreferenceManager;
using RelativeLayout = Android.Widget.RelativeLayout;
using Rect = Android.Graphics.Rect;

#endregion

namespace PellaTra.Activities
{
    public class BaseActivity : FragmentActivity, IParentCallback
    {
        #region Private Fields

        private AlleriaBroadcastReceiver BroadcastReceiver;
        /// <summary>
        /// Set in OnKeyDown on the first Back key-down; subclasses read it.
        /// </summary>
        protected bool ShortPress;

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Empty hooks that subclasses override to react to background task broadcasts.
        /// </summary>
        public virtual void OnTaskStarted(TaskEnum taskEnum)
        {
        }

        public virtual void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
        }

        #endregion

        #region Protected Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set title
            RequestWindowFeature(WindowFeatures.NoTitle);

            // Connectivity broadcast receiver
            BroadcastReceiver = new AlleriaBroadcastReceiver();
            // Created and wired once per instance; registration follows the resume and pause
            // cycle.
            BroadcastReceiver.Receive += BroadcastReceiver_Receive;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Check if single user
            if (AlleriaApplication.Employee == null)
            {
                // Single-user mode needs the preference flag and a stored PIN above zero; an
                // unknown or inactive employee leaves this activity in place with no one logged
                // in.
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                if (prefs.GetBoolean(SharedLogic.PreferencesSingleUser, false))
                {
                    int pin = prefs.GetInt(SharedLogic.PreferencesSingleUserPin, 0);
                    if (pin > 0)
                    {
                        var employee = DbLogic.GetEmployeeByPin(pin);
                        if (employee != null && employee.IsActive)
                        {
                            // Set single user in application 
                            AlleriaApplication.SetEmployeeDetails(employee);
                            AlleriaApplication.RefreshLoginData();

                            // Start activity function
                            StartActivity(typeof(MainActivity));
                            // Execution continues after Finish, so the receiver is still
                            // registered here and unregistered in the matching OnPause.
                            Finish();
                        }
                    }
                }
            }

            // Refresh application phone settings
            AlleriaApplication.RefreshPhoneSettings();

            // Register connectivity intent filter
            var intentFilter = new IntentFilter();

            intentFilter.AddAction("com.lantalor.dorvibex.taskstarted");
            intentFilter.AddAction("com.lantalor.dorvibex.taskcompleted");
            intentFilter.AddAction("com.lantalor.dorvibex.taskcancelled");
            intentFilter.AddAction(ConnectivityManager.ConnectivityAction);
            // NotExported limits delivery to broadcasts from this app and the system.
            RegisterReceiver(BroadcastReceiver, intentFilter, ReceiverFlags.NotExported);
        }

        protected override void OnPause()
        {
            // Must pair with the registration in OnResume; unregistering a receiver that is not
            // registered throws.
            UnregisterReceiver(BroadcastReceiver);

            base.OnPause();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch ((MenuItemEnum)item.ItemId)
                {
                    case MenuItemEnum.NfcAdmin:
                        StartActivity(typeof(AdminNfcActivity));
                        break;

                    case MenuItemEnum.Stats:
                        StartActivity(typeof(StatisticsActivity));
                        break;

                    case MenuItemEnum.SyncNow:
                        // Sync items only queue a DataSyncTask; progress comes back through the
                        // task broadcasts handled in BroadcastReceiver_Receive.
                        SyncData(DataSyncFlags.All);
                        break;

                    case MenuItemEnum.CancelSync:
                        if (IsSyncing)
                            CancelSyncData();
                        break;

                    case MenuItemEnum.StartTrip:
                        // The trip state is written locally first and then queued for sync.
                        DbLogic.SetEmployeeTrip(AlleriaApplication.Employee, true);
                        SyncData(DataSyncFlags.EmployeeTrips);
                        break;

                    case MenuItemEnum.EndTrip:
                        DbLogic.SetEmployeeTrip(AlleriaApplication.Employee, false);
                        SyncData(DataSyncFlags.EmployeeTrips);
                        break;

                    case MenuItemEnum.PhoneHelpdesk:
                        // ActionCall places the call directly instead of opening the dialer, which
                        // needs the call-phone permission.
                        var phoneCall = new Intent(Intent.ActionCall);
                        phoneCall.SetData(Android.Net.Uri.Parse(string.Concat("tel:", SharedLogic.HelpdeskNumber)));
                        StartActivity(phoneCall);
                        break;

                    case MenuItemEnum.NewMessage:
                        StartActivity(typeof(NewMessageActivity));
                        break;

                    case MenuItemEnum.NewExpense:
                        StartActivity(typeof(NewExpenseActivity));
                        break;

                    case MenuItemEnum.MoveToLocation:
                        // These items only broadcast an action; they have an effect only where
                        // some receiver handles it.
                        var intentLoc = new Intent("com.lantalor.dorvibex.movetolocation");
                        SendBroadcast(intentLoc);
                        break;

                    case MenuItemEnum.MoveToDestination:
                        var intentDest = new Intent("com.lantalor.dorvibex.movetodestination");
                        SendBroadcast(intentDest);
                        break;

                    case MenuItemEnum.StartExcursion:
                        // Depends on LoginData holding an open time id for the current employee.
                        DbLogic.StartExcursion(AlleriaApplication.LoginData.OpenTimeId, AlleriaApplication.Employee.EmployeeId);
                        SyncData(DataSyncFlags.Excursions);
                        break;

                    case MenuItemEnum.Settings:
                        StartActivity(typeof(SettingsActivity));
                        break;

                    case MenuItemEnum.BiotouchEnroller:
                        AlleriaApplication.RefreshScanData();
                        StartActivity(typeof(BiotouchActivity));
                        break;

                    case MenuItemEnum.Retask:
                        StartActivityForResult(typeof(RetaskActivity), 1);
                        break;

                    case MenuItemEnum.PrivacyPolicy:
                        SharedLogic.OpenBrowser(this, "https://www.dorvibex.example/MobilePrivacyPolicy.aspx");
                        break;
                }

                // The base call runs for every item, handled here or not.
                return base.OnOptionsItemSelected(item);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BaseActivity.OnOptionsItemSelected", ex);
                throw;
            }
        }

        private void BroadcastReceiver_Receive(Context context, Intent data)
        {
            // Set task enum from intent
            var taskEnumInt = data.GetIntExtra("Task", 0);
            if (!Enum.TryParse(taskEnumInt.ToString(CultureInfo.InvariantCulture), true, out TaskEnum taskEnum))
                taskEnum = TaskEnum.Unknown;

            // Get result
            var result = data.GetStringExtra("Result");

            // Determine action
            switch (data.Action)
            {
                case "com.lantalor.dorvibex.taskstarted":
                    OnTaskStarted(taskEnum);
                    break;

                case "com.lantalor.dorvibex.taskcompleted":
                // Cancelled tasks go through the same completion hook as completed ones, with
                // whatever Result string was sent.
                case "com.lantalor.dorvibex.taskcancelled":
                    OnTaskCompleted(taskEnum, result);
                    break;

                case ConnectivityManager.ConnectivityAction:
                    if (AlleriaApplication.IsSetup())
                        Task.Factory.StartNew(() => AlleriaApplication.ConnectivityHelper.Check());
                    break;
            }
        }

        protected void SyncData(DataSyncFlags dataSyncFlags)
        {
            var task = new DataSyncTask(dataSyncFlags);
            TaskQueue.Instance.Queue(task);
        }

        protected bool IsSyncing => TaskQueue.Instance.IsSyncing;

        protected void CancelSyncData()
        {
            TaskQueue.Instance.CancelAll();
        }

        #endregion

        #region IParentCallback Methods

        public void RequestSync(DataSyncFlags dataSyncFlags)
        {
            SyncData(dataSyncFlags);
        }

        /// <summary>
        /// Virtual so an activity can replace the default canceled-and-finish behaviour.
        /// </summary>
        public virtual void RequestCancel()
        {
            SetResult(Result.Canceled);
            Finish();
        }

        public void RequestShowToast(int messageId, ToastLength length)
        {
            Toast.MakeText(this, messageId, length).Show();
        }

        public void RequestShowToast(string message, ToastLength length)
        {
            Toast.MakeText(this, message, length).Show();
        }

        public void RequestFinish()
        {
            SetResult(Result.Ok);
            Finish();
        }

        /// <summary>
        /// Activities that track position override this; the base gives no location.
        /// </summary>
        public virtual Location RequestLocation()
        {
            return null;
        }

        public void RequestShowOptionsMenu()
        {
            OpenOptionsMenu();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                if (e.Action == KeyEventActions.Down)
                {
                    // Consuming the Back key-down and tracking it keeps the default handling from
                    // finishing the activity on key-down.
                    e.StartTracking();
                    if (e.RepeatCount == 0)
                        ShortPress = true;
                    return true;
                }
            }

            return base.OnKeyDown(keyCode, e);
        }

        #endregion

        public Fragment GetSelectedFragment(FragmentAdapterBase fragmentAdapter, ViewPager pager)
        {
            // Builds the tag a pager adapter gives its fragments, e.g. pager id 5 and item id 2
            // give android:switcher:5:2; returns null if no fragment carries that tag.
            return SupportFragmentManager.FindFragmentByTag("android:switcher:" + pager.Id + ":" + fragmentAdapter.GetItemId(pager.CurrentItem));
        }

        public override void Finish()
        {
            base.Finish();
            // Called straight after the base call so no close animation plays; the start overrides
            // below do the same for opening.
            OverridePendingTransition(0, 0);
        }

        public override void StartActivity(Intent intent)
        {
            base.StartActivity(intent);
            OverridePendingTransition(0, 0);
        }

        public override void StartActivityForResult(Intent intent, int requestCode)
        {
            base.StartActivityForResult(intent, requestCode);
            OverridePendingTransition(0, 0);
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // On a touch-down outside the focused text field's visible area, focus is cleared and
            // the soft keyboard hidden; the event is still dispatched normally.
            if (ev.Action == MotionEventActions.Down)
            {
                View v = CurrentFocus;
                if (v is EditText)
                {
                    Rect outRect = new Rect();
                    v.GetGlobalVisibleRect(outRect);
                    var x = (int)ev.GetX();
                    var y = (int)ev.GetY();
                    var point = new Rect(x, y, x, y);
                    if (!outRect.Contains(point))
                    {
                        v.ClearFocus();
                        InputMethodManager imm = (InputMethodManager)GetSystemService(InputMethodService);
                        imm.HideSoftInputFromWindow(v.WindowToken, HideSoftInputFlags.None);
                    }
                }
            }
            return base.DispatchTouchEvent(ev);
        }
        public override void OpenOptionsMenu()
        {
            Configuration config = Resources.Configuration;
            // On screens larger than normal, the configuration is temporarily marked normal-sized
            // around the base call and then restored, so the menu opens under the normal-size
            // layout.
            if ((config.ScreenLayout & ScreenLayout.SizeMask) > ScreenLayout.SizeNormal)
            {
                ScreenLayout originalScreenLayout = config.ScreenLayout;
                config.ScreenLayout = ScreenLayout.SizeNormal;
                base.OpenOptionsMenu();
                config.ScreenLayout = originalScreenLayout;
            }
            else
            {
                base.OpenOptionsMenu();
            }
        }
    }
}
