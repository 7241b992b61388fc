/*
 * Hosts a ViewPager of transaction fragments and, once Process is called, runs a chain of child
 * activities through StartActivityForResult. The chain is either team login, or schedule selection
 * followed by the site-mismatch, survey and extra-data steps, and OnActivityResult picks each next
 * step from the previous request code. While resumed, the activity captures NFC tag discovery
 * through foreground dispatch and passes each tag to the fragment adapter. Task callbacks and
 * Back-key handling are also routed to the fragments. A canceled child, or a finished extra-data
 * or team-login step, ends this activity with that result, while state shared between steps lives
 * in AlleriaApplication's ScanData, TeamData and LoginData.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Nfc;
using AndroidX.ViewPager.Widget;
using AndroidX.Fragment.App;
using System;
using PellaTra.FragmentAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;
using PellaTra.Interfaces;
using PellaTra.Db;

namespace PellaTra.Activities
{

    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class TransActivity : LocationActivity, ViewPager.IOnPageChangeListener, IProcess
    {

        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult switches on them to
        /// choose the next step, so each value must stay distinct.
        /// </summary>
        private const int RequestSchedule = 0;
        private const int RequestMismatchSite = 1;
        private const int RequestExtraData = 2;
        private const int RequestTeamLogin = 3;
        private const int RequestSurveys = 4;

        private TransFragmentAdapter FragmentAdapter;
        private ViewPager ViewPager;
        private NfcAdapter NfcAdapter;
        /// <summary>
        /// Invalid-site dialog built once in OnCreate; Process shows it when the scanned site
        /// differs from the scheduled site, and both of its closing paths cancel and finish.
        /// </summary>
        private Dialog AlertDialogue;

        public TransActivity() : base(false)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                // RequestWindowFeature must come before SetContentView, otherwise Android throws
                // once content has been added.
                RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.activity_trans);

                // Null on devices without NFC hardware; OnResume checks for that before enabling
                // dispatch.
                NfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                FragmentAdapter = new TransFragmentAdapter(SupportFragmentManager);
                ViewPager = FindViewById<ViewPager>(Resource.Id.view_pager_container);
                ViewPager.Adapter = FragmentAdapter;
                // Keeps every page except the current one alive offscreen, so with 3 pages the
                // limit is 2, all three fragments stay created and they keep their state while the
                // user swipes.
                ViewPager.OffscreenPageLimit = FragmentAdapter.Count - 1;
                ViewPager.AddOnPageChangeListener(this);

                CreateAlertDialogue();
            }
            catch (Exception ex)
            {
                // Logs against the current employee and then rethrows, so the failure still
                // reaches Android; the other handlers in this class follow the same pattern.
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnCreate", ex);
                throw;
            }
        }



        /// <summary>
        /// Location updates are not used here; Process reads BestLocation when it stores the scan.
        /// </summary>
        public override void LocationChanged(Android.Locations.Location location)
        {
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // Foreground dispatch sends every discovered tag to this activity while it is in
                // front; SingleTop makes the PendingIntent reach this existing instance through
                // OnNewIntent instead of starting a new one.
                if (NfcAdapter != null)
                {
                    IntentFilter tagDetected = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                    IntentFilter[] tagFilters = new IntentFilter[] { tagDetected };
                    Intent intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                    // Mutable lets the system add the tag extras to the intent before it is
                    // delivered.
                    PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Mutable);
                    NfcAdapter.EnableForegroundDispatch(this, pendingIntent, tagFilters, null);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnResume", ex);
                throw;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                // Wraps the tag intent and leaves it to the adapter to decide which fragment
                // handles the scan.
                ScannedNfcTagData nfcTagData = new ScannedNfcTagData(intent);
                FragmentAdapter.FragmentOnNfcTag(nfcTagData);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnNewIntent", ex);
                throw;
            }
        }

        /// <summary>
        /// Entry point of the post-scan flow through IProcess. It stores the best location with the
        /// scan and posts fragment removal to the UI thread. It then starts the first child: team
        /// login if active; otherwise, after the schedule-site check, the schedule picker, or else
        /// the mismatch, survey or extra-data step.
        /// </summary>
        public void Process()
        {
            try
            {
                AlleriaApplication.ScanData.StoreLocationData(BestLocation);

                RunOnUiThread(delegate
                {
                    FragmentAdapter.RemoveAllFragments();
                });

                if (AlleriaApplication.TeamData.IsTeamLogin)
                {
                    StartActivityForResult(typeof(TeamActivity), RequestTeamLogin);
                }
                else
                {
                    // A ScheduleId of 0 means no schedule was matched, so the site check is
                    // skipped.
                    if (AlleriaApplication.ScanData.ScheduleId != 0)
                    {
                        Schedule schedule = DbLogic.GetSchedule(AlleriaApplication.ScanData.ScheduleId);
                        // A schedule with no site accepts any scan. Example: schedule at site A,
                        // scan at site B, so the dialog is shown (or a toast with cancel and
                        // finish when there is no dialog) and no child activity is started.
                        if (schedule.SiteUniqueId != null && schedule.SiteUniqueId != AlleriaApplication.ScanData.SiteUniqueId)
                        {
                            if (AlertDialogue != null)
                            {
                                AlertDialogue.Show();
                            }
                            else
                            {
                                Toast.MakeText(this, SharedLogic.ApplySiteFlavour(Resource.String.message_invlaid_site), ToastLength.Long).Show();
                                SetResult(Result.Canceled);
                                Finish();
                            }
                            return;
                        }
                    }

                    // Set when the schedule step is skipped, so the mismatch, survey and
                    // extra-data chain starts directly from here.
                    bool requestMismatchSite = false;
                    if (SharedLogic.SupportSchedules)
                    {
                        // With unplanned schedules allowed the picker is always shown; when they
                        // are disabled it is shown only if the employee has at least one schedule
                        // at the scanned site.
                        if (!AlleriaApplication.DisableUnplannedSchedule)
                        {
                            StartActivityForResult(typeof(TransScheduleActivity), RequestSchedule);
                        }
                        else
                        {
                            if (DbLogic.GetSchedulesForSite(AlleriaApplication.Employee.EmployeeId, AlleriaApplication.ScanData.SiteUniqueId).Count > 0)
                            {
                                StartActivityForResult(typeof(TransScheduleActivity), RequestSchedule);
                            }
                            else
                            {
                                requestMismatchSite = true;
                            }
                        }
                    }
                    else
                    {
                        requestMismatchSite = true;
                    }

                    // Same order as the RequestSchedule branch of OnActivityResult: mismatch check
                    // first, then surveys only for a logged-in user with the feature on, else
                    // extra data.
                    if (requestMismatchSite)
                    {
                        if (DetectMismatchSite(AlleriaApplication.ScanData.SiteIdentifier))
                        {
                            StartActivityForResult(typeof(TransMismatchSiteActivity), RequestMismatchSite);
                            return;
                        }

                        if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureSurveys)
                        {
                            StartActivityForResult(typeof(TransSurveyActivity), RequestSurveys);
                            return;
                        }

                        StartActivityForResult(typeof(TransExtraDataActivity), RequestExtraData);
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.Process", ex);
                throw;
            }
        }

        /// <summary>
        /// Advances the chain: schedule, then an optional mismatch step, then an optional survey,
        /// then extra data. Extra data or team login finishes this activity with the child's
        /// result. Any canceled child ends the whole flow as canceled, and a canceled team step
        /// clears the team-login flag first.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {

                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode != Result.Canceled)
                {

                    switch (requestCode)
                    {

                        case RequestSchedule:
                            if (DetectMismatchSite(AlleriaApplication.ScanData.SiteIdentifier))
                            {
                                StartActivityForResult(typeof(TransMismatchSiteActivity), RequestMismatchSite);
                            }
                            else
                            {
                                if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureSurveys)
                                {
                                    StartActivityForResult(typeof(TransSurveyActivity), RequestSurveys);
                                }
                                else
                                {
                                    StartActivityForResult(typeof(TransExtraDataActivity), RequestExtraData);
                                }
                            }
                            return;

                        case RequestMismatchSite:
                            if (AlleriaApplication.LoginData.IsLoggedIn && AlleriaApplication.EnableFeatureSurveys)
                            {
                                StartActivityForResult(typeof(TransSurveyActivity), RequestSurveys);
                            }
                            else
                            {
                                StartActivityForResult(typeof(TransExtraDataActivity), RequestExtraData);
                            }
                            return;
                        case RequestSurveys:
                            StartActivityForResult(typeof(TransExtraDataActivity), RequestExtraData);
                            return;

                        case RequestExtraData:
                            SetResult(resultCode);
                            Finish();
                            return;
                        case RequestTeamLogin:
                            // Reset so the next Process call does not route to TeamActivity again.
                            AlleriaApplication.TeamData.IsTeamLogin = false;
                            SetResult(resultCode);
                            Finish();
                            return;

                    }

                }
                else
                {
                    if (requestCode == RequestTeamLogin)
                    {
                        AlleriaApplication.TeamData.IsTeamLogin = false;
                    }
                    SetResult(resultCode);
                    Finish();
                }

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnActivityResult", ex);
                throw;
            }
        }

        /// <summary>
        /// Clears the fragments and reports Canceled before the default back handling closes the
        /// activity.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                FragmentAdapter.RemoveAllFragments();
                SetResult(Result.Canceled);
                base.OnBackPressed();
            }
            catch (Exception ex)
            {

                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnBackPressed", ex);
                throw;
            }
        }

        /// <summary>
        /// Task callbacks are forwarded to the fragments through the adapter.
        /// </summary>
        public override void OnTaskStarted(TaskEnum taskEnum)
        {
            FragmentAdapter.FragmentOnTaskStarted(taskEnum);
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                FragmentAdapter.FragmentOnTaskCompleted(taskEnum, result);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnTaskCompleted", ex);
                throw;
            }
        }

        #region ViewPager.IOnPageChangeListener

        public void OnPageScrollStateChanged(int p0)
        {
            // Focus is adjusted only when the scroll state changes, using the page that is current
            // at that moment.
            FragmentAdapter.FragmentHandleFocus(p0, ViewPager.CurrentItem);
        }

        public void OnPageScrolled(int p0, float p1, int p2)
        {
        }

        public void OnPageSelected(int p0)
        {
        }

        #endregion

        /// <summary>
        /// Returns true when the employee has an open time record whose login site differs from
        /// siteIdentifier, compared case-insensitively. InSiteUniqueId, converted with ToString, is
        /// compared when present; InSiteRef is used only without it. Example: no unique id,
        /// InSiteRef "abc", scan "ABC", result false. No open record or an empty InSiteRef gives
        /// false.
        /// </summary>
        private bool DetectMismatchSite(string siteIdentifier)
        {
            Time openTimeRecord = DbLogic.GetOpenTime(AlleriaApplication.Employee.EmployeeId);
            bool requestMismatchSite = false;

            if (openTimeRecord != null)
            {
                if (openTimeRecord.InSiteUniqueId.HasValue)
                {
                    if (!openTimeRecord.InSiteUniqueId.Value.ToString().Equals(siteIdentifier, StringComparison.InvariantCultureIgnoreCase))
                    {
                        requestMismatchSite = true;
                    }
                }
                if (!openTimeRecord.InSiteUniqueId.HasValue && !string.IsNullOrEmpty(openTimeRecord.InSiteRef))
                {
                    if (!openTimeRecord.InSiteRef.Equals(siteIdentifier, StringComparison.InvariantCultureIgnoreCase))
                    {
                        requestMismatchSite = true;
                    }
                }
            }
            return requestMismatchSite;
        }



        /// <summary>
        /// Back key-up is always consumed. Only a short press is offered to the current fragment,
        /// and OnKeyLongPress clears ShortPress so a long press never reaches this branch. If the
        /// fragment returns true, page 0 cancels and finishes, while any other page jumps back to
        /// page 0.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    if (ShortPress)
                    {
                        AndroidX.Fragment.App.Fragment fragment = GetSelectedFragment(FragmentAdapter, ViewPager);
                        if (fragment is IBackButtonCallback)
                        {
                            if (((IBackButtonCallback)fragment).OnShortBackPress())
                            {
                                if (ViewPager.CurrentItem == 0)
                                {
                                    FragmentAdapter.RemoveAllFragments();
                                    SetResult(Result.Canceled);
                                    Finish();
                                }
                                else
                                {
                                    ViewPager.CurrentItem = 0;
                                }
                            }
                        }
                    }
                    ShortPress = false;
                    return true;
                }
                else
                {
                    return base.OnKeyUp(keyCode, e);
                }

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnKeyUp", ex);
                throw;
            }


        }

        /// <summary>
        /// A long Back press clears ShortPress so the key-up that follows does nothing. The
        /// fragment is told whether page 0 is showing. On true, the activity cancels and returns
        /// the KeyEvent in the result intent. Other keys return false, which leaves them to default
        /// handling.
        /// </summary>
        public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    ShortPress = false;
                    AndroidX.Fragment.App.Fragment fragment = GetSelectedFragment(FragmentAdapter, ViewPager);
                    if (fragment is IBackButtonCallback)
                    {
                        if (((IBackButtonCallback)fragment).OnLongBackPress(ViewPager.CurrentItem == 0))
                        {
                            FragmentAdapter.RemoveAllFragments();
                            Intent intent = new Intent();
                            intent.PutExtra("KeyEvent", e);
                            SetResult(Result.Canceled, intent);
                            Finish();
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransActivity.OnKeyLongPress", ex);
                throw;
            }


        }


        /// <summary>
        /// Both OK and cancelling the dialog, for example with Back, end the flow as Canceled.
        /// </summary>
        private void CreateAlertDialogue()
        {
            AlertDialog.Builder alertDialogueBuilder = new AlertDialog.Builder(this);
            alertDialogueBuilder.SetTitle("Invalid Site");
            alertDialogueBuilder.SetMessage(SharedLogic.ApplySiteFlavour(Resource.String.message_invlaid_site));
            alertDialogueBuilder.SetNeutralButton("OK", (s, e) =>
            {
                SetResult(Result.Canceled);
                Finish();
            });
            AlertDialogue = alertDialogueBuilder.Create();
            AlertDialogue.CancelEvent += (s, e) =>
            {
                SetResult(Result.Canceled);
                Finish();
            };
        }
    }
}
