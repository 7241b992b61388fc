/*
 * Shows the employee's on-site status screen and handles the main login, logout and
 * return-from-excursion button. OnResume and each finished DataSync task call HandleLoginState. It
 * reads the shared AlleriaApplication.LoginData and Employee, fills the labels and chronometers,
 * and stores in RequestedAction whether the button currently means login or logout.
 * BtnAction_Click later copies that stored action into ScanData for TransActivity. Before that, it
 * may send the user to ExcursionActivity, AutoLogoutActivity or the audit fragment instead. The
 * options menu is built in OnCreateOptionsMenu, and its trip, excursion and retask items are shown
 * or hidden in OnPrepareOptionsMenu.
 */
using System;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;

namespace PellaTra.Fragments
{
    /// <summary>
    /// OnFocus and OnBlur do nothing here, and of all task callbacks only DataSync changes the
    /// screen.
    /// </summary>
    public class MainStatusFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        /// <summary>
        /// Host activity cast in OnAttach; it is used only to switch to the audit fragment when the
        /// button is pressed.
        /// </summary>
        private IFragmentAdapterCallback FragmentAdapterCallback;
        /// <summary>
        /// Set only by HandleLoginState, to Login or Logout. Until that runs with a non-null
        /// Employee, it holds the enum's default value, and that value is what BtnAction_Click
        /// passes on.
        /// </summary>
        private SharedLogic.ActionTypeEnum RequestedAction;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View v = inflater.Inflate(Resource.Layout.activity_main_status, container, false);
                Button btnAction = v.FindViewById<Button>(Resource.Id.btnAction);
                ImageButton btnMenu = v.FindViewById<ImageButton>(Resource.Id.btnMenu);
                btnAction.Click += BtnAction_Click;
                // The menu button asks the host activity to open the options menu; the cast throws
                // if the activity does not implement IParentCallback.
                btnMenu.Click += (s, e) =>
                {
                    ((IParentCallback)Activity).RequestShowOptionsMenu();
                };
                return v;
            }
            catch (Exception ex)
            {
                // Logs the failure with the current employee and rethrows, so the error is
                // recorded and still reaches the caller; the other handlers follow the same
                // pattern.
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                // Runs after base.OnResume so the view exists, and refreshes the screen from
                // shared state that may have changed while another activity was in front.
                HandleLoginState();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.OnResume", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            // The cast throws InvalidCastException if the host does not implement
            // IFragmentAdapterCallback, so attaching to such a host fails at once.
            FragmentAdapterCallback = (IFragmentAdapterCallback)context;
            base.OnAttach(context);
        }

        private void BtnAction_Click(object sender, EventArgs e)
        {
            try
            {
                // While on an excursion, the button goes straight to ExcursionActivity and skips
                // the auto-logout and audit checks below.
                if (AlleriaApplication.LoginData.IsOnExcursion)
                {
                    Activity.StartActivityForResult(typeof(ExcursionActivity), (int)AlleriaApplication.StartActivityRequestCodes.Excursion);
                }
                else
                {
                    // When no employee is set, employee id 0 is looked up.
                    var autoLogoutTime = DbLogic.GetOpenAutoLogoutTime(AlleriaApplication.Employee?.EmployeeId ?? 0);
                    // If an auto-logout time is open and correction is disabled (or no employee is
                    // set), only the local logged-in flag is cleared and the click continues.
                    // Because IsLoggedIn is now false, the audit check is skipped and
                    // TransActivity starts with the stored RequestedAction.
                    if (autoLogoutTime != null && (AlleriaApplication.Employee == null || AlleriaApplication.DisableAutologoutCorrection))
                    {
                        AlleriaApplication.LoginData.IsLoggedIn = false;
                    }
                    else if (autoLogoutTime != null)
                    {
                        // If an auto-logout time is open and correction is allowed, the user is
                        // sent to AutoLogoutActivity, and this click does nothing else.
                        Activity.StartActivityForResult(typeof(AutoLogoutActivity), (int)AlleriaApplication.StartActivityRequestCodes.AutoLogout);
                        return;
                    }

                    // Short-circuit order matters: SelectFragmentType runs only when the user is
                    // logged in, audits are enabled and uncompleted audits exist. The toast
                    // replaces the transaction only if that switch returns true; otherwise control
                    // falls through to TransActivity.
                    if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureAudits && HasUncompletedAudits() && FragmentAdapterCallback != null && FragmentAdapterCallback.SelectFragmentType(typeof(MainAuditFragment)))
                    {
                        ((MainActivity)Activity).RequestShowToast(Resource.String.inspectionsMustBeCompleted, ToastLength.Long);
                    }
                    else
                    {
                        // ScanData is refreshed first, then given ScheduleId 0 and the action
                        // chosen by the last HandleLoginState, before TransActivity is started.
                        AlleriaApplication.RefreshScanData();
                        AlleriaApplication.ScanData.ScheduleId = 0;
                        AlleriaApplication.ScanData.RequestedAction = RequestedAction;
                        Activity.StartActivityForResult(typeof(TransActivity), (int)AlleriaApplication.StartActivityRequestCodes.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.BtnAction_Click", ex);
                throw;
            }
        }

        private void HandleLoginState()
        {
            // With no employee, the views keep their inflated state and RequestedAction is not
            // changed.
            if (AlleriaApplication.Employee == null)
            {
                return;
            }

            Button btnAction = View.FindViewById<Button>(Resource.Id.btnAction);
            TextView lblHeadline = View.FindViewById<TextView>(Resource.Id.lblHeadline);
            TextView lblSub = View.FindViewById<TextView>(Resource.Id.lblState);
            TextView lblSite = View.FindViewById<TextView>(Resource.Id.lblSite);
            TextView lblSiteAddress = View.FindViewById<TextView>(Resource.Id.lblSiteAddress);
            Chronometer chronoStartTime = View.FindViewById<Chronometer>(Resource.Id.chronoStartTime);
            Chronometer chronoExcursion = View.FindViewById<Chronometer>(Resource.Id.chronoExcursion);
            TextView lblTrip = View.FindViewById<TextView>(Resource.Id.lblTrip);

            lblHeadline.Text = AlleriaApplication.Employee.EmployeeName;

            // The trip label is visible only when trips are enabled, silent auto-trip is off and
            // the employee's trip is active.
            if (SharedLogic.IsTripEnabled() && !SharedLogic.SilentAutoTrip())
            {
                lblTrip.Visibility = AlleriaApplication.Employee.IsTripActive ? ViewStates.Visible : ViewStates.Gone;
                lblTrip.Text = SharedLogic.ApplyTripFlavour(Resource.String.trippModeIsOn);
            }
            else
            {
                lblTrip.Visibility = ViewStates.Gone;
            }

            bool isLoggedIn = false;

            // Example: IsLoggedIn is true and an auto-logout time is open. With correction
            // disabled, the screen shows logged out. With correction enabled, it shows logged in,
            // and the next click goes to AutoLogoutActivity.
            if (AlleriaApplication.LoginData.IsLoggedIn &&
                (DbLogic.GetOpenAutoLogoutTime(AlleriaApplication.Employee.EmployeeId) == null || (AlleriaApplication.Employee != null && !AlleriaApplication.DisableAutologoutCorrection)))
            {
                isLoggedIn = true;
            }

            if (!isLoggedIn)
            {
                // When logged out, the button means login, and site details and both timers are
                // hidden.
                RequestedAction = SharedLogic.ActionTypeEnum.Login;
                btnAction.SetText(Resource.String.login);
                lblSub.SetText(Resource.String.statusOff);
                lblSite.Visibility = ViewStates.Gone;
                lblSiteAddress.Visibility = ViewStates.Gone;
                chronoStartTime.Visibility = ViewStates.Gone;
                chronoExcursion.Visibility = ViewStates.Gone;
            }
            else
            {
                RequestedAction = SharedLogic.ActionTypeEnum.Logout;
                // Being on an excursion changes only the button text; RequestedAction stays
                // Logout.
                if (AlleriaApplication.LoginData.IsOnExcursion)
                {
                    btnAction.SetText(Resource.String.returnFromExcursion);
                }
                else
                {
                    btnAction.SetText(Resource.String.logout);
                }
                lblSub.SetText(Resource.String.statusOn);
                lblSite.Text = AlleriaApplication.LoginData.SiteName;
                lblSiteAddress.Text = AlleriaApplication.LoginData.SiteAddress;
                lblSite.Visibility = ViewStates.Visible;
                lblSiteAddress.Visibility = ViewStates.Visible;
                chronoStartTime.Visibility = ViewStates.Visible;
                // Base holds LoggedInDateTime ticks, which FormatChrono subtracts from the current
                // DateTime ticks. The tick handler rewrites Text on every tick with the prefixed
                // elapsed time.
                chronoStartTime.Base = AlleriaApplication.LoginData.LoggedInDateTime.Ticks;
                chronoStartTime.ChronometerTick += Chrono_ChronometerTick;
                // Formatted once before Start so the label is correct before the first tick.
                FormatChrono(chronoStartTime, Resource.String.timeOnSite);
                chronoStartTime.Start();
                if (AlleriaApplication.LoginData.IsOnExcursion)
                {
                    chronoExcursion.Visibility = ViewStates.Visible;
                    // The excursion timer works the same way, counting from ExcursionStartDateTime
                    // with its own prefix.
                    chronoExcursion.Base = AlleriaApplication.LoginData.ExcursionStartDateTime.Ticks;
                    chronoExcursion.ChronometerTick += ExcursionChrono_ChronometerTick;
                    FormatChrono(chronoExcursion, Resource.String.timeOnExcursion);
                    chronoExcursion.Start();
                }
                else
                {
                    chronoExcursion.Visibility = ViewStates.Gone;
                }
            }
        }

        private void Chrono_ChronometerTick(object sender, EventArgs e)
        {
            Chronometer chrono = (Chronometer)sender;
            FormatChrono(chrono, Resource.String.timeOnSite);
        }

        private void ExcursionChrono_ChronometerTick(object sender, EventArgs e)
        {
            Chronometer chrono = (Chronometer)sender;
            FormatChrono(chrono, Resource.String.timeOnExcursion);
        }

        private void FormatChrono(Chronometer chrono, int textPrefixId)
        {
            // Example: an elapsed 36,000,000,000 ticks is one hour, shown as "01:00:00". The hh
            // format gives only the hours component, so 25 hours also shows "01:00:00".
            long elapsed = CommonLogic.Fixed(DateTime.Now).Ticks - chrono.Base;
            string timePrefix = Application.Context.GetText(textPrefixId);
            string sinceTime = new TimeSpan(elapsed).ToString("hh\\:mm\\:ss");
            chrono.Text = timePrefix + " " + sinceTime;
        }

        /// <summary>
        /// Only DataSync matters: the contents are hidden behind the progress bar while it runs.
        /// </summary>
        public void TaskStarted(TaskEnum taskEnum)
        {
            if (taskEnum != TaskEnum.DataSync)
            {
                return;
            }

            ProgressBar pb = View.FindViewById<ProgressBar>(Resource.Id.pbSyncing);
            LinearLayout llContents = View.FindViewById<LinearLayout>(Resource.Id.llContents);

            pb.Visibility = ViewStates.Visible;
            llContents.Visibility = ViewStates.Gone;
        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                if (taskEnum != TaskEnum.DataSync)
                {
                    return;
                }

                ProgressBar pb = View.FindViewById<ProgressBar>(Resource.Id.pbSyncing);
                LinearLayout llContents = View.FindViewById<LinearLayout>(Resource.Id.llContents);

                pb.Visibility = ViewStates.Gone;
                llContents.Visibility = ViewStates.Visible;

                // After sync, the contents come back and the labels and RequestedAction are
                // rebuilt from shared state.
                HandleLoginState();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.TaskCompleted", ex);
                throw;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                IMenuItem item;
                // The second argument is the item id from MenuItemEnum and the third is the
                // display order. StartTrip and EndTrip share order 2 and are both added;
                // OnPrepareOptionsMenu shows at most one of them.
                item = menu.Add(0, (int)MenuItemEnum.SyncNow, 1, Resource.String.scheduleWork);
                item.SetIcon(Android.Resource.Drawable.IcMenuRotate);
                item = menu.Add(0, (int)MenuItemEnum.StartTrip, 2, SharedLogic.ApplyTripFlavour(Resource.String.startTripp));
                item.SetIcon(Android.Resource.Drawable.IcMenuDirections);
                item = menu.Add(0, (int)MenuItemEnum.EndTrip, 2, SharedLogic.ApplyTripFlavour(Resource.String.finishTripp));
                item.SetIcon(Android.Resource.Drawable.IcMenuDirections);
                item = menu.Add(0, (int)MenuItemEnum.StartExcursion, 3, Resource.String.refreshSettings);
                item.SetIcon(Android.Resource.Drawable.IcMenuRecentHistory);
                item = menu.Add(0, (int)MenuItemEnum.PhoneHelpdesk, 4, Resource.String.help);
                item.SetIcon(Android.Resource.Drawable.IcMenuCall);
                // With no helpdesk number, the help item stays in the menu but is disabled.
                if (String.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    item.SetEnabled(false);
                }
                item = menu.Add(0, (int)MenuItemEnum.Settings, 5, Resource.String.toggleDarkMode);
                item.SetIcon(Android.Resource.Drawable.IcMenuPreferences);
                if (AlleriaApplication.EnableRetask)
                {
                    item = menu.Add(0, (int)MenuItemEnum.Retask, 6, Resource.String.retask);
                    item.SetIcon(Android.Resource.Drawable.IcMenuAgenda);
                }
                // The NFC write item is added only for admins with NFC enabled in the app, and
                // only if the device has an adapter that is switched on when the menu is built.
                if (AlleriaApplication.EnableNfc && AlleriaApplication.Employee?.IsAdmin == true)
                {
                    NfcAdapter nfc = NfcAdapter.GetDefaultAdapter(this.Context);
                    if (nfc != null && nfc.IsEnabled)
                    {
                        item = menu.Add(0, (int)MenuItemEnum.NfcAdmin, 7, Resource.String.nfcWrite);
                        item.SetIcon(Android.Resource.Drawable.IcMenuManage);
                    }
                }
                if (AlleriaApplication.Employee?.IsBiotouchEnroller == true)
                {
                    item = menu.Add(0, (int)MenuItemEnum.BiotouchEnroller, 7, Resource.String.enrollBiotouch);
                    item.SetIcon(Android.Resource.Drawable.IcMenuWeek);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.OnCreateOptionsMenu", ex);
                throw;
            }
            // The base call sits after the try block, so it is skipped when an exception is
            // rethrown.
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                bool autostartTripOn = SharedLogic.AutoStartTrip();

                // FindItem returns null for items that were never added, such as Retask when that
                // feature is off; the code below guards for this.
                var startTripItem = menu.FindItem((int)MenuItemEnum.StartTrip);
                var finishTripItem = menu.FindItem((int)MenuItemEnum.EndTrip);

                IMenuItem startExcursionItem = menu.FindItem((int)MenuItemEnum.StartExcursion);
                IMenuItem retaskItem = menu.FindItem((int)MenuItemEnum.Retask);

                if (startExcursionItem != null)
                {
                    // The excursion item shows only when logged in and not already on an
                    // excursion.
                    if (AlleriaApplication.LoginData.IsLoggedIn && !AlleriaApplication.LoginData.IsOnExcursion)
                    {
                        startExcursionItem.SetVisible(true);
                    }
                    else
                    {
                        startExcursionItem.SetVisible(false);
                    }
                }

                bool showStart = false;
                bool showStop = false;

                // With no employee, both trip flags stay false and the retask item's visibility is
                // left as it was.
                if (AlleriaApplication.Employee != null)
                {
                    if (SharedLogic.IsTripEnabled())
                    {
                        if (AlleriaApplication.Employee.IsTripActive)
                        {
                            showStop = true;
                        }
                        else
                        {
                            showStart = true;
                        }

                    }

                    if (retaskItem != null)
                    {
                        // Retask shows only when logged in and the employee has at least one
                        // uncompleted schedule today.
                        retaskItem.SetVisible(AlleriaApplication.LoginData.IsLoggedIn && DbLogic.GetTodayUncompletedScheduleCountForEmployee(AlleriaApplication.Employee.EmployeeId) > 0);
                    }
                }

                // Auto-start on first login, or silent auto-trip, hides both trip items whatever
                // the trip state.
                if ((autostartTripOn && AlleriaApplication.LoginData.IsFirstLogin) || SharedLogic.SilentAutoTrip())
                {
                    showStart = false;
                    showStop = false;
                }

                startTripItem?.SetVisible(showStart);
                finishTripItem?.SetVisible(showStop);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.OnPrepareOptionsMenu", ex);
                throw;
            }
            base.OnPrepareOptionsMenu(menu);
        }

        public void OnFocus()
        {
        }

        public void OnBlur()
        {
        }

        /// <summary>
        /// Any database failure is logged under "ValidateAudits" and treated as no uncompleted
        /// audits, so the button carries on to TransActivity.
        /// </summary>
        private static bool HasUncompletedAudits()
        {
            try
            {
                return DbLogic.HasUncompletedAudits();
            }
            catch (Exception e)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainStatusFragment.ValidateAudits", e);
            }

            return false;
        }
    }
}
