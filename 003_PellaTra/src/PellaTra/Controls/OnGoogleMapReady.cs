/*
 * Turns the map-ready callback into a C# event, so OnMapReady hands the GoogleMap to every
 * subscribed handler and does nothing when none are subscribed.
 */
using System;
using Android.Gms.Maps;

namespace PellaTra.Controls
{
    public class OnGoogleMapReady : Java.Lang.Object, IOnMapReadyCallback
    {
        public event Action<GoogleMap> MapReadyAction;

        public void OnMapReady(GoogleMap googleMap)
        {
            MapReadyAction?.Invoke(googleMap);
        }
    }
}
