/*
 * Shows a Google map with markers for the device's current position and a target site, draws a
 * route polyline from a directions response, and recentres the camera when local broadcasts
 * arrive. The site coordinates and name come from the hosting activity's intent. The current
 * position comes from the parent callback. Both are read once in OnCreateView. A caller hands in
 * directions through SetDirections, which obtains the map asynchronously on first use and then
 * runs GenerateDirections to place markers and, when the response is OK and both points are known,
 * SetupDirections to draw the route. The broadcast receiver is registered in OnResume and
 * unregistered in OnPause, so camera moves only happen while the fragment is resumed.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using BrataNor;
using PellaTra.Controls;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;

namespace PellaTra.Fragments
{
    public class MapDisplayFragment : FragmentBase, IMappingCallback
    {
        /// <summary>
        /// Created in OnCreateView. OnResume and OnPause register and unregister this same
        /// instance, so it must exist before the first resume.
        /// </summary>
        private AlleriaBroadcastReceiver BroadcastReceiver;
        /// <summary>
        /// Set from the context in OnAttach, which the fragment lifecycle runs before OnCreateView
        /// reads the current location through it.
        /// </summary>
        private IParentCallback ParentCallback;
        /// <summary>
        /// Stays null when the parent reports no usable position. Markers, camera moves, route
        /// drawing and the MoveToLocation menu item all depend on it being set.
        /// </summary>
        private LatLng CurrentLocation;
        private LatLng SiteLocation;
        private string SiteName;
        /// <summary>
        /// Null until the GetMapAsync callback fires. Map operations either check it first or run
        /// on the path that starts from that callback.
        /// </summary>
        private GoogleMap Map;
        /// <summary>
        /// The last response passed to SetDirections. It is only drawn when its Result is OK.
        /// </summary>
        private DirectionsResponse Directions;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.fragment_map_display, container, false);

                try
                {
                    // GetDoubleExtra returns the default 0 for a missing extra, so an intent
                    // without coordinates yields a site at 0,0 rather than a null SiteLocation.
                    var siteLat = Activity.Intent.GetDoubleExtra("SiteLat", 0);
                    var siteLon = Activity.Intent.GetDoubleExtra("SiteLng", 0);
                    SiteLocation = new LatLng(siteLat, siteLon);
                    SiteName = Activity.Intent.GetStringExtra("SiteName");
                }
                catch
                {
                    // A failure while reading the intent leaves no site, which suppresses the site
                    // marker and the route.
                    SiteLocation = null;
                    SiteName = "(Unknown)";
                }

                try
                {
                    var location = ParentCallback.RequestLocation();
                    // A zero latitude or longitude is treated as no fix. A location of 0.0, 151.2
                    // is rejected the same as a null one, leaving CurrentLocation null.
                    if (location != null && location.Latitude != 0 && location.Longitude != 0)
                    {
                        CurrentLocation = new LatLng(location.Latitude, location.Longitude);
                    }
                }
                catch
                {
                    CurrentLocation = null;
                }

                // Receiver events are routed to BroadcastReceiver_Receive. Registration waits
                // until OnResume.
                BroadcastReceiver = new AlleriaBroadcastReceiver();
                BroadcastReceiver.Receive += BroadcastReceiver_Receive;

                var btnMenu = view.FindViewById<ImageButton>(Resource.Id.imgButtonMenu);
                btnMenu.Click += (s, e) =>
                {
                    // The host activity must implement IParentCallback, otherwise this cast throws
                    // when the button is clicked.
                    var activity = (IParentCallback)Activity;
                    activity.RequestShowOptionsMenu();
                };

                return view;
            }
            catch (Exception ex)
            {
                // Logs with the current employee and the method name, then rethrows so an
                // inflation failure still reaches the framework.
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(OnCreateView)}", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            ParentCallback = (IParentCallback)context;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Only the two camera actions are accepted. Registering with NotExported keeps
            // broadcasts from other apps from reaching the receiver.
            var intentFilter = new IntentFilter();

            intentFilter.AddAction("com.lantalor.dorvibex.movetolocation");
            intentFilter.AddAction("com.lantalor.dorvibex.movetodestination");
            Activity.RegisterReceiver(BroadcastReceiver, intentFilter, ReceiverFlags.NotExported);
        }

        public override void OnPause()
        {
            // Must mirror the registration in OnResume, because unregistering a receiver that is
            // not registered throws.
            Activity.UnregisterReceiver(BroadcastReceiver);

            base.OnPause();
        }

        private void BroadcastReceiver_Receive(Context context, Intent data)
        {
            // Both actions animate to a fixed view at zoom 14 with no bearing or tilt. They differ
            // only in the target.
            switch (data.Action)
            {
                case "com.lantalor.dorvibex.movetolocation":
                    // Ignored until the map is ready and a current position is known.
                    if (Map == null || CurrentLocation == null) break;
                    var camPosCurrentLoc = CameraPosition.InvokeBuilder();
                    camPosCurrentLoc.Target(CurrentLocation);
                    camPosCurrentLoc.Zoom(14);
                    camPosCurrentLoc.Bearing(0);
                    camPosCurrentLoc.Tilt(0);
                    var camPosCurrent = camPosCurrentLoc.Build();
                    Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(camPosCurrent));
                    break;
                case "com.lantalor.dorvibex.movetodestination":
                    if (Map == null) break;
                    var camPosDestLoc = CameraPosition.InvokeBuilder();
                    camPosDestLoc.Target(SiteLocation);
                    camPosDestLoc.Zoom(14);
                    camPosDestLoc.Bearing(0);
                    camPosDestLoc.Tilt(0);
                    var camPosDest = camPosDestLoc.Build();
                    Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(camPosDest));
                    break;
            }
        }

        private void SetupMapIfNeeded()
        {
            try
            {
                // On the first call this finds the child map fragment and requests the map
                // asynchronously. Later calls reuse the stored map and go straight to
                // GenerateDirections.
                if (Map == null)
                {
                    var frgmtMap = ChildFragmentManager.FindFragmentById(Resource.Id.map);
                    var mapReadyCallback = new OnGoogleMapReady();

                    mapReadyCallback.MapReadyAction += (googleMap) =>
                    {
                        // The map is stored before generating, because GenerateDirections and
                        // SetupDirections both read Map.
                        Map = googleMap;
                        Map.MapType = GoogleMap.MapTypeNormal;
                        if (Map != null)
                        {
                            GenerateDirections();
                        }
                    };

                    // GetMapAsync is issued on the UI thread, and the ready callback then delivers
                    // the map.
                    Activity.RunOnUiThread(() =>
                    {
                        ((AlleriaSupportMapFragment)frgmtMap).GetMapAsync(mapReadyCallback);
                    });
                }
                else
                {
                    GenerateDirections();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so SetDirections does not throw from here.
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(SetupMapIfNeeded)}", ex);
            }
        }

        private void SetupDirections()
        {
            try
            {
                // Nothing is drawn unless both endpoints and the map exist. GenerateDirections
                // also requires an OK response before calling this.
                if (CurrentLocation != null && SiteLocation != null && Map != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            // Converts the stored response into an ordered list of points. These
                            // become a 5-pixel-wide polyline in the shared line colour.
                            var listDirectionPoint = GoogleApiManager.Instance.GetDirectionPointList(Directions);
                            var polylineOpt = new PolylineOptions()
                                .InvokeWidth(5)
                                .InvokeColor(GoogleApiManager.LINE_COLOUR);

                            foreach (var item in listDirectionPoint)
                            {
                                polylineOpt.Add(item);
                            }

                            Map.AddPolyline(polylineOpt);

                            // Once the route is on the map, the progress container is hidden and
                            // the map frame is shown.
                            View.FindViewById<RelativeLayout>(Resource.Id.alleria_progress_container).Visibility = ViewStates.Gone;
                            View.FindViewById<FrameLayout>(Resource.Id.map).Visibility = ViewStates.Visible;
                        }
                        catch (NullReferenceException ex)
                        {
                            // A NullReferenceException inside the UI-thread delegate is only
                            // logged. Any other exception is logged and rethrown.
                            SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(SetupDirections)}.Delegate", ex);
                        }
                        catch (Exception ex)
                        {
                            SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(SetupDirections)}.Delegate", ex);
                            throw;
                        }
                    });
                }
            }
            catch (NullReferenceException ex)
            {
                // Uses the same split as the delegate. Null references are only logged. Other
                // exceptions are rethrown to the caller, where GenerateDirections logs them again
                // and stops.
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(SetupDirections)}", ex);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(SetupDirections)}", ex);
                throw;
            }
        }

        /// <summary>
        /// The response is stored before the map setup runs, because the map-ready path reads it
        /// from the field.
        /// </summary>
        public void SetDirections(DirectionsResponse directions)
        {
            Directions = directions;
            SetupMapIfNeeded();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                // Item ids come from MenuItemEnum. The order values 1 to 3 fix each item's
                // position in the menu.
                var itemBack = menu.Add(0, (int)MenuItemEnum.MoveToLocation, 1, Resource.String.back);
                itemBack.SetIcon(Android.Resource.Drawable.IcMenuDirections);

                var itemReScan = menu.Add(0, (int)MenuItemEnum.MoveToDestination, 2, Resource.String.retry_scan);
                itemReScan.SetIcon(Android.Resource.Drawable.IcMenuDirections);

                var itemHelp = menu.Add(0, (int)MenuItemEnum.PhoneHelpdesk, 3, Resource.String.help_call);
                itemHelp.SetIcon(Android.Resource.Drawable.IcMenuCall);

                // When no helpdesk number is configured, the helpdesk item stays visible but is
                // disabled.
                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    itemHelp.SetEnabled(false);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(OnCreateOptionsMenu)}", ex);
                throw;
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            try
            {
                // Hides the move-to-location item when no current position was obtained, since
                // there is no position to move to.
                if (CurrentLocation == null)
                {
                    var itemHome = menu.FindItem((int)MenuItemEnum.MoveToLocation);
                    itemHome.SetVisible(false);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(OnPrepareOptionsMenu)}", ex);
                throw;
            }

            base.OnPrepareOptionsMenu(menu);
        }

        private void GenerateDirections()
        {
            try
            {
                // The green current-location marker and the initial camera centre are placed only
                // when a position is known.
                if (CurrentLocation != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        var markerLocationOptions = new MarkerOptions();

                        markerLocationOptions.SetPosition(CurrentLocation);
                        markerLocationOptions.SetTitle("Your Location");
                        markerLocationOptions.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueGreen));
                        Map.AddMarker(markerLocationOptions);

                        // Centres on the current position at zoom 14 without animation.
                        var cuLocCent = CameraUpdateFactory.NewLatLngZoom(CurrentLocation, 14);
                        Map.MoveCamera(cuLocCent);
                    });
                }

                if (SiteLocation != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        var markerSiteOptions = new MarkerOptions();

                        markerSiteOptions.SetPosition(SiteLocation);
                        markerSiteOptions.SetTitle(SiteName);
                        Map.AddMarker(markerSiteOptions);

                        // The camera is centred on the site only as a fallback. When a current
                        // position exists, that position keeps priority.
                        if (CurrentLocation == null)
                        {
                            var cuSiteCent = CameraUpdateFactory.NewLatLngZoom(SiteLocation, 14);
                            Map.MoveCamera(cuSiteCent);
                        }

                        // Once the site marker is placed, the loading indicator is replaced by the
                        // map even if no route follows.
                        View.FindViewById<RelativeLayout>(Resource.Id.alleria_progress_container).Visibility = ViewStates.Gone;
                        View.FindViewById<FrameLayout>(Resource.Id.map).Visibility = ViewStates.Visible;
                    });
                }

                // The route is drawn only when both endpoints are known and the response result is
                // OK. Any other result leaves just the markers.
                if (CurrentLocation != null && SiteLocation != null && Directions != null && Directions.Result == GoogleResultEnum.OK)
                {
                    SetupDirections();
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those rethrown from SetupDirections, are logged and not
                // propagated.
                SharedLogic.LogException(AlleriaApplication.Employee, $"{nameof(MapDisplayFragment)}.{nameof(GenerateDirections)}", ex);
            }
        }
    }
}
