/*
 * Shows a paged set of map fragments and feeds them driving directions from the device's position
 * to a site whose coordinates come in as the SiteLat and SiteLng intent extras. OnCreate connects
 * the fragment adapter to the ViewPager and reads the site. FragmentAdapter_OnFragmentReady is
 * called by the adapter's FragmentReady event and by the first location fix, and it acts only once
 * every fragment has created its view. Directions are fetched on a background task and handed to
 * the fragments through the adapter. On the Back key, the selected fragment decides whether the
 * screen moves to the first page or finishes with a Canceled result.
 */
using Android.App;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using BrataNor;
using PellaTra.Db;
using PellaTra.FragmentAdapters;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;
using System.Threading.Tasks;
using static PellaTra.FragmentAdapters.MapFragmentAdapter;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MapActivity : LocationActivity
    {
        private MapFragmentAdapter FragmentAdapter;
        private AndroidX.ViewPager.Widget.ViewPager ViewPager;
        /// <summary>
        /// Last directions result. It stays null until a request has run with a known current
        /// location, and it is handed to the fragments even while null.
        /// </summary>
        private DirectionsResponse Directions;
        private LatLng SiteLocation;
        /// <summary>
        /// Set once, from the first non-null fix in LocationChanged. Later fixes never change it.
        /// </summary>
        private LatLng CurrentLocation;

        public MapActivity() : base(true)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                // Create your application here
                SetContentView(Resource.Layout.view);

                FragmentAdapter = new MapFragmentAdapter(SupportFragmentManager);
                FragmentAdapter.FragmentReady += FragmentAdapter_OnFragmentReady;
                ViewPager = FindViewById<AndroidX.ViewPager.Widget.ViewPager>(Resource.Id.viewpager);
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

                ViewPager.Adapter = FragmentAdapter;
                // Keeping every page alive lets all fragments create their views.
                // FragmentAdapter_OnFragmentReady waits for that by comparing ViewCreatedCount
                // with Count.
                ViewPager.OffscreenPageLimit = FragmentAdapter.Count;
                try
                {
                    // A missing extra reads as 0, so an intent without coordinates gives a site at
                    // latitude 0, longitude 0, not a null SiteLocation.
                    double lat = Intent.GetDoubleExtra("SiteLat", 0);
                    double lng = Intent.GetDoubleExtra("SiteLng", 0);
                    SiteLocation = new LatLng(lat, lng);
                }
                catch
                {
                    SiteLocation = null;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapActivity.OnCreate", ex);
                throw;
            }
        }

        /// <summary>
        /// Runs on every fragment-ready event and once more on the first location fix. Work starts
        /// only when ViewCreatedCount equals Count, so whichever of the two happens last triggers
        /// the directions step.
        /// </summary>
        private void FragmentAdapter_OnFragmentReady(object sender, EventArgs e)
        {
            try
            {
                if (FragmentAdapter.ViewCreatedCount == FragmentAdapter.Count)
                {
                    string countryCode = SharedLogic.CountryCode;
                    UnitOfMeasureEnum unitType;
                    // UK, US and ZA get miles. Every other country code, including an unset one,
                    // gets kilometres.
                    if (countryCode == "UK" || countryCode == "US" || countryCode == "ZA")
                    {
                        unitType = UnitOfMeasureEnum.Miles;
                    }
                    else
                    {
                        unitType = UnitOfMeasureEnum.Km;
                    }
                    // The directions call runs off the UI thread. The continuation fires only when
                    // the task faults, and it logs the task's exception.
                    Task.Factory.StartNew(() =>
                    {
                        // With no location, no request is made and the fragments get whatever
                        // Directions already holds. Before the first successful request that is
                        // null.
                        if (CurrentLocation != null)
                        {
                            Directions = GoogleApiManager.Instance.GetDirections(new DirectionsRequest
                            {
                                LatLngFrom = CurrentLocation,
                                LatLngTo = SiteLocation,
                                UnitOfMeasure = unitType
                            });
                        }

                        FragmentAdapter.FragmentSetDirections(Directions);
                    }).ContinueWith(t => SharedLogic.LogException(AlleriaApplication.Employee, "MapActivity.FragmentAdapter_OnFragmentReady.Task", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapActivity.FragmentAdapter_OnFragmentReady", ex);
                throw;
            }
        }

        /// <summary>
        /// Only the first non-null fix is used. It fills CurrentLocation and re-runs the ready
        /// check, so directions are fetched if all fragment views already exist.
        /// </summary>
        public override void LocationChanged(Android.Locations.Location Location)
        {
            if (CurrentLocation == null && Location != null)
            {
                CurrentLocation = new LatLng(Location.Latitude, Location.Longitude);
                FragmentAdapter_OnFragmentReady(this, EventArgs.Empty);
            }
        }

        public override Android.Locations.Location RequestLocation()
        {
            return this.BestLocation;
        }

        /// <summary>
        /// Back is always consumed here and ShortPress is reset. Other keys go to the base class.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    if (this.ShortPress)
                    {
                        var fragment = GetSelectedFragment(FragmentAdapter, ViewPager);
                        // When the fragment answers true, the first page closes the activity with
                        // a Canceled result and any other page returns to page 0. A false answer,
                        // or a fragment without IBackButtonCallback, changes nothing.
                        if (fragment is IBackButtonCallback
                          && ((IBackButtonCallback)fragment).OnShortBackPress())
                        {
                            if (ViewPager.CurrentItem == 0)
                            {
                                FragmentAdapter.RemoveAllFragments();
                                SetResult(Result.Canceled);
                                Finish();
                            }
                            else
                                ViewPager.CurrentItem = 0;
                        }
                    }
                    this.ShortPress = false;
                    return true;
                }
                else
                    return base.OnKeyUp(keyCode, e);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapActivity.OnKeyUp", ex);
                throw;
            }
        }

        /// <summary>
        /// Clearing ShortPress keeps the key-up that follows a long press from also acting as a
        /// short press. The fragment is told whether page 0 is showing. If it answers true, the
        /// activity finishes with Canceled and puts the KeyEvent in the result intent. Non-Back
        /// keys return false without calling the base class.
        /// </summary>
        public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (keyCode == Keycode.Back)
                {
                    this.ShortPress = false;
                    var fragment = GetSelectedFragment(FragmentAdapter, ViewPager);
                    if (fragment is IBackButtonCallback && ((IBackButtonCallback)fragment).OnLongBackPress(ViewPager.CurrentItem == 0))
                    {
                        FragmentAdapter.RemoveAllFragments();
                        var intent = new Android.Content.Intent();
                        intent.PutExtra("KeyEvent", e);
                        SetResult(Result.Canceled, intent);
                        Finish();
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MapActivity.OnKeyLongPress", ex);
                throw;
            }
        }
    }
}
