/*
 * Runs the setup steps as fragments in a ViewPager backed by SetupFragmentAdapter. The activity is
 * its own page-change listener and passes each scroll-state change to the adapter, together with
 * the current page, so fragments can handle focus. Background task results reaching
 * OnTaskCompleted are also routed to the fragments through the adapter. Pressing back clears the
 * fragments and finishes the activity, which returns control to StartupActivity's
 * OnActivityResult.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;

using Fragment = AndroidX.Fragment.App.Fragment;
using ViewPager = AndroidX.ViewPager.Widget.ViewPager;

namespace PellaTra.Activities
{
    [Activity]
    public class SetupActivity : BaseActivity, ViewPager.IOnPageChangeListener
    {
        private SetupFragmentAdapter _fragmentAdapter;
        private ViewPager _viewPager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                RequestWindowFeature(WindowFeatures.NoTitle);

                SetContentView(Resource.Layout.SetupView);

                _fragmentAdapter = new SetupFragmentAdapter(SupportFragmentManager);

                _viewPager = FindViewById<ViewPager>(Resource.Id.ViewPager);
                _viewPager.Adapter = _fragmentAdapter;
                // Keeps every page alive off screen. For example, with 4 setup pages the limit is
                // 3, so swiping never destroys a fragment and its entered values.
                _viewPager.OffscreenPageLimit = _fragmentAdapter.Count - 1;
                // Registered after the adapter is set; only OnPageScrollStateChanged does any
                // work.
                _viewPager.AddOnPageChangeListener(this);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SetupActivity.OnCreate", ex);
                throw;
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // Fragments are removed before the base back handling; Finish then closes the
                // activity even if the base call did not.
                _fragmentAdapter.RemoveAllFragments();
                base.OnBackPressed();
                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SetupActivity.OnBackPressed", ex);
                throw;
            }
        }

        public void OnPageScrollStateChanged(int state)
        {
            // Passes the scroll state together with the page index, so the adapter can tell which
            // fragment should take focus.
            _fragmentAdapter.FragmentHandleFocus(state, _viewPager.CurrentItem);
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // Task results are not handled here; the adapter passes them on to its fragments.
                _fragmentAdapter.FragmentOnTaskCompleted(taskEnum, result);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SetupActivity.OnTaskCompleted", ex);
                throw;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Adds one item in group 0 at order 1, using MenuItemEnum.PrivacyPolicy as its id
                // and HelpText as its title.
                menu.Add(0, (int)MenuItemEnum.PrivacyPolicy, 1, Resource.String.HelpText)
                    .SetIcon(Android.Resource.Drawable.IcDialogInfo);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SetupActivity.OnCreateOptionsMenu", ex);
                throw;
            }
            return base.OnCreateOptionsMenu(menu);
        }
    }
}
