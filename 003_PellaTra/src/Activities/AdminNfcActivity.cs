/*
 * Hosts a pager of admin fragments and forwards NFC tag scans, background task events, page scroll
 * state and Back key handling to those fragments through the fragment adapter. NFC foreground
 * dispatch is turned on in OnResume and off in OnPause, so tags are delivered to this activity
 * only while it is in the foreground. Each scanned tag comes back as a new intent in OnNewIntent,
 * is wrapped in ScannedNfcTagData and passed to the adapter. A short Back press and a long Back
 * press share the ShortPress flag, so that a long press is not also handled as a short press on
 * key-up.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Tasks;
using AndroidX.ViewPager.Widget;
using AndroidX.Fragment.App;
using System;
using Android.Nfc;
using AndroidResult = Android.App.Result;
using PellaTra.Logic;
using PellaTra.Db;
using PellaTra.Enums;
using Android.Provider;
using Debug = System.Diagnostics.Debug;

namespace PellaTra.Activities
{
    [Activity]
    public class AdminNfcActivity : BaseActivity, ViewPager.IOnPageChangeListener
    {
        private AdminNfcFragmentAdapter FragmentAdapter;
        private ViewPager ViewPager;
        private NfcAdapter NfcAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);

                SetContentView(Resource.Layout.layout_activity_admin_nfc);

                // Null on a device without NFC; OnResume and OnPause check for null, so the
                // activity still runs without it.
                NfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                
                FragmentAdapter = new AdminNfcFragmentAdapter(SupportFragmentManager);
                this.ViewPager = FindViewById<ViewPager>(Resource.Id.fragment_container);
                this.ViewPager.Adapter = FragmentAdapter;
                // Keeps every page alive while the user swipes; for example, with 3 pages the
                // limit is 2, so no page is torn down and page state survives moving between
                // pages.
                this.ViewPager.OffscreenPageLimit = this.FragmentAdapter.Count - 1;
                this.ViewPager.AddOnPageChangeListener(this);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnCreate", ex);
                throw;
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                if (NfcAdapter != null)
                {
                    // Only ActionTagDiscovered is listed, so a tag of any technology is sent here
                    // while the activity is resumed.
                    IntentFilter handleTagFilter = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                    IntentFilter[] filters = new IntentFilter[] { handleTagFilter };

                    // SingleTop makes the system deliver the scan to this running instance through
                    // OnNewIntent instead of starting a new activity.
                    Intent intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);

                    // Must be mutable because the system adds the tag extras to this intent when
                    // it fires it.
                    PendingIntent pendingIntent =
                        PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Mutable);


                    // Android requires this call while the activity is resumed and a matching
                    // disable before it pauses, which OnPause does.
                    NfcAdapter.EnableForegroundDispatch(this, pendingIntent, filters, null);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnResume", ex);
                throw;
            }
        }

        protected override void OnPause()
        {
            // Disabling comes before base.OnPause because foreground dispatch has to be released
            // while the activity is still in the foreground.
            if (NfcAdapter != null)
                NfcAdapter.DisableForegroundDispatch(this);

            base.OnPause();
        }

        protected override void OnNewIntent(Intent intent)
        {
            var nfcTag = new ScannedNfcTagData(intent);
            FragmentAdapter.FragmentOnNfcTag(nfcTag);
        }

        public override void OnTaskStarted(TaskEnum taskEnum)
        {
            try
            {
                FragmentAdapter.FragmentOnTaskStarted(taskEnum);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnTaskStarted", ex);
                throw;
            }
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                FragmentAdapter.FragmentOnTaskCompleted(taskEnum, result);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnTaskCompleted", ex);
                throw;
            }
        }

        public void OnPageScrollStateChanged(int p0)
        {
            try
            {
                // Passes the pager's scroll state together with the current page index, so the
                // adapter can change focus once a swipe settles.
                this.FragmentAdapter.FragmentHandleFocus(p0, this.ViewPager.CurrentItem);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnPageScrollStateChanged", ex);
                throw;
            }
        }

        public void OnPageScrolled(int p0, float p1, int p2)
        {

        }

        public void OnPageSelected(int p0)
        {

        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                // Back is always consumed here, so the base class never sees a Back key-up.
                if (keyCode == Keycode.Back)
                {
                    // A long press clears ShortPress first, so only a plain tap reaches the
                    // fragment check.
                    if (this.ShortPress)
                    {
                        var fragment = GetSelectedFragment(this.FragmentAdapter, this.ViewPager);
                        // The selected fragment decides whether Back may leave; a fragment that
                        // does not implement IBackButtonCallback blocks Back completely.
                        if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnShortBackPress())
                        {
                            // From the first page Back closes the activity with Canceled; from any
                            // other page it only returns to the first page.
                            if (this.ViewPager.CurrentItem == 0)
                            {
                                FragmentAdapter.RemoveAllFragments();
                                SetResult(AndroidResult.Canceled);
                                Finish();
                            }
                            else
                            {
                                this.ViewPager.CurrentItem = 0;
                            }
                        }
                    }

                    // Reset on every Back key-up, so the next press starts from a clean state.
                    this.ShortPress = false;
                    return true;
                }

                return base.OnKeyUp(keyCode, e);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnKeyUp", ex);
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
                    // The fragment is told whether the first page is showing; if it agrees, the
                    // activity closes at once from any page.
                    if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnLongBackPress(this.ViewPager.CurrentItem == 0))
                    {
                        FragmentAdapter.RemoveAllFragments();

                        var data = new Intent();
                        // The key event goes back to the caller, so it can tell a long-press exit
                        // from a short-press exit, which carries no data.
                        data.PutExtra("KeyEvent", e);
                        SetResult(AndroidResult.Canceled, data);

                        Finish();
                    }
                    return true;
                }

                // Any other long-pressed key is reported as not handled.
                return false;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, nameof(AdminNfcActivity) + ".OnKeyLongPress", ex);
                throw;
            }
        }
    }
}
