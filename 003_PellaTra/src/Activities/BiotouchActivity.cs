/*
 * Hosts a paged set of fragments for a Biotouch scan and routes outside events to them through
 * BiotouchFragmentAdapter. While resumed, NFC tag discoveries come to this activity, are wrapped
 * as ScannedNfcTagData in OnNewIntent and passed to the adapter, as are task start and completion
 * events. Process removes the fragments and shows an expiry dialog that can queue an enrollment
 * task for the scanned site. The Back key is handled on key-up and long press so the current
 * fragment decides whether to leave a page or close the activity.
 */
using System;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Android.Runtime;
using Android.OS;
using Android.Nfc;
using Android.Content;
using Android.App;
using Android.Views;
using PellaTra.Tasks;
using PellaTra.Logic;
using PellaTra.FragmentAdapters;


namespace PellaTra.Activities
{
    using Interfaces;

    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class BiotouchActivity : LocationActivity, ViewPager.IOnPageChangeListener, IProcess
    {
        private BiotouchFragmentAdapter FragmentAdapter;
        private ViewPager ViewPager;
        private NfcAdapter NfcAdapter;

        public BiotouchActivity() : base(false)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                RequestWindowFeature(WindowFeatures.NoTitle);

                SetContentView(Resource.Layout.Biotouch_Scan);

                // Null on devices without NFC; OnResume then skips foreground dispatch.
                NfcAdapter = NfcAdapter.GetDefaultAdapter(this);

                FragmentAdapter = new BiotouchFragmentAdapter(SupportFragmentManager);

                ViewPager = FindViewById<ViewPager>(Resource.Id.Pager);
                ViewPager.Adapter = FragmentAdapter;
                // A limit of one less than the page count keeps every page loaded at once instead
                // of rebuilding pages as the user swipes.
                ViewPager.OffscreenPageLimit = FragmentAdapter.Count - 1;
                ViewPager.AddOnPageChangeListener(this);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnCreate", ex);
                throw;
            }
        }

        /// <summary>
        /// Location updates are ignored on this screen.
        /// </summary>
        public override void LocationChanged(Android.Locations.Location location)
        {

        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Foreground dispatch sends discovered tags to this activity while it is in front.
                // SingleTop makes the pending intent reach the running instance through
                // OnNewIntent rather than starting a new one, and Mutable lets the system add the
                // tag data to it.
                if (NfcAdapter != null)
                {
                    IntentFilter tagDetected = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                    IntentFilter[] intentFiltersArray = new IntentFilter[] { tagDetected };
                    Intent nfcIntent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                    PendingIntent nfcPendingIntent = PendingIntent.GetActivity(this, 0, nfcIntent, PendingIntentFlags.Mutable);
                    NfcAdapter.EnableForegroundDispatch(this, nfcPendingIntent, intentFiltersArray, null);
                }
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnResume", ex);
                throw;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                // Each delivered intent is wrapped and handed to the adapter's FragmentOnNfcTag.
                ScannedNfcTagData scannedNfcTagData = new ScannedNfcTagData(intent);
                FragmentAdapter.FragmentOnNfcTag(scannedNfcTagData);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnNewIntent", ex);
                throw;
            }
        }

        /// <summary>
        /// Clears the fragments and shows the expiry dialog; ShowDialog(0) calls OnCreateDialog the
        /// first time and Android reuses that dialog for later calls with the same id.
        /// </summary>
        public void Process()
        {
            try
            {
                FragmentAdapter.RemoveAllFragments();
                ShowDialog(0);
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.Process", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds the same dialog for any id. Yes sends the enrollment request, which finishes the
        /// activity; No finishes it with nothing queued.
        /// </summary>
        protected override Dialog OnCreateDialog(int id)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);

            dialog.SetMessage(Resource.String.BiotouchCodeExpire);
            dialog.SetTitle(Resource.String.BiotouchExpire);
            dialog.SetPositiveButton(Resource.String.Yes, (_, o) =>
            {
                SendEnrollmentRequest();
            });
            dialog.SetNegativeButton(Resource.String.No, (_, o) =>
            {
                Finish();
            });

            return dialog.Create();
        }

        private void SendEnrollmentRequest()
        {
            try
            {
                FragmentAdapter.RemoveAllFragments();

                // SiteIdentifier must be a GUID string; otherwise the Guid constructor throws,
                // which is logged and rethrown before anything is queued.
                System.Guid siteId = new System.Guid(AlleriaApplication.ScanData.SiteIdentifier);

                TaskQueue.Instance.Queue(new BiotouchEnrollmentTask(siteId));

                Finish();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.SendEnrollmentRequest", ex);
                throw;
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // Fragments are removed and the result set to Canceled before the base call
                // finishes the activity, so the caller sees a cancel.
                FragmentAdapter.RemoveAllFragments();
                SetResult(Result.Canceled);
                base.OnBackPressed();
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnBackPressed", ex);
                throw;
            }
        }

        /// <summary>
        /// Task start and completion events from the base activity go straight to the adapter.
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
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnTaskCompleted", ex);
                throw;
            }
        }

        #region View Pager OnPageChangeListener 

        /// <summary>
        /// On each scroll state change the adapter gets the new state and the current page index to
        /// handle focus.
        /// </summary>
        public void OnPageScrollStateChanged(int p0)
        {
            FragmentAdapter.FragmentHandleFocus(p0, ViewPager.CurrentItem);
        }

        public void OnPageScrolled(int p0, float p1, int p2)
        {
        }

        public void OnPageSelected(int p0)
        {
        }

        #endregion

        #region Keyboard Events

        /// <summary>
        /// Back is handled on key-up. A short press acts only when ShortPress is set and the
        /// current fragment's OnShortBackPress returns true: on the first page the activity
        /// finishes as Canceled, on any other page the pager jumps back to page 0.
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

                        if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnShortBackPress())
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
                    // ShortPress is cleared and true returned for every Back key-up, so the key is
                    // consumed even when nothing happens.
                    ShortPress = false;
                    return true;
                }
                else
                {
                    return base.OnKeyUp(keyCode, e);
                }
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnKeyUp", ex);
                throw;
            }
        }

        /// <summary>
        /// A long Back press clears ShortPress so the key-up that follows does nothing. The
        /// fragment's OnLongBackPress is told whether the first page is showing; if it returns true
        /// the activity finishes as Canceled with the KeyEvent in the result intent.
        /// </summary>
        public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    ShortPress = false;

                    AndroidX.Fragment.App.Fragment fragment = GetSelectedFragment(FragmentAdapter, ViewPager);

                    if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnLongBackPress(ViewPager.CurrentItem == 0))
                    {
                        FragmentAdapter.RemoveAllFragments();

                        Intent intent = new Intent();
                        intent.PutExtra("KeyEvent", e);
                        SetResult(Result.Canceled, intent);
                        Finish();
                    }
                    return true;
                }
                else
                {
                    // Other keys return false, leaving their long press unhandled.
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "BiotouchActivity.OnKeyLongPress", ex);
                throw;
            }
        }

        #endregion
    }
}
