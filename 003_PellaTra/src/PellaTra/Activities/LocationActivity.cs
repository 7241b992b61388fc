/*
 * Base activity that keeps a best-known device location from all non-passive providers and reports
 * each change to subclasses through LocationChanged. OnResume registers this activity as a
 * listener, either for one single update per enabled provider or for continuous updates, and
 * OnPause and OnDestroy unregister it. Every candidate location, whether a last-known fix or a
 * fresh update, goes through DetermineBestLocation, which keeps whatever
 * SharedLogic.DetermineBetterLocation returns.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

using PellaTra.Logic;

using System.Collections.Generic;

namespace PellaTra.Activities
{
    public abstract class LocationActivity : BaseActivity, ILocationListener
    {
        private LocationManager LocationMgr;
        protected Location BestLocation { get; set; }
        /// <summary>
        /// Set by the subclass constructor: true requests one update per enabled provider, false
        /// requests continuous updates.
        /// </summary>
        private bool IsSingleShot { get; set; }

        protected LocationActivity(bool isSingleShot)
        {
            this.IsSingleShot = isSingleShot;
        }

        protected override void OnResume()
        {
            base.OnResume();

            this.LocationMgr = (LocationManager)this.GetSystemService("location");
            if (this.LocationMgr == null)
            {
                return;
            }

            // Removing first keeps repeated resumes from registering this listener twice.
            this.LocationMgr.RemoveUpdates(this);

            // Passing false lists disabled providers too; the enabled check below decides which
            // ones seed the best location.
            IList<string> providers = this.LocationMgr.GetProviders(false);
            if (providers == null)
            {
                return;
            }

            foreach (var provider in providers)
            {
                if (provider == LocationManager.PassiveProvider)
                {
                    continue;
                }

                if (this.LocationMgr.IsProviderEnabled(provider))
                {
                    var location = this.LocationMgr.GetLastKnownLocation(provider);
                    this.DetermineBestLocation(location);
                    if (this.IsSingleShot == true)
                    {
                        this.LocationMgr.RequestSingleUpdate(provider, this, Looper.MainLooper);
                    }
                }

                // In continuous mode every non-passive provider is registered, enabled or not, for
                // updates no more often than every 2 seconds and 1 metre.
                if (this.IsSingleShot != false) continue;
                var minTimeMillis = 2000;
                var minDistanceMeters = 1.0f;
                this.LocationMgr.RequestLocationUpdates(provider, minTimeMillis, minDistanceMeters, this);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            if (this.LocationMgr == null)
            {
                return;
            }

            this.LocationMgr.RemoveUpdates(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (this.LocationMgr == null)
            {
                return;
            }

            this.LocationMgr.RemoveUpdates(this);
        }

        private void DetermineBestLocation(Location location)
        {
            var newLocation = SharedLogic.DetermineBetterLocation(this.BestLocation, location);
            // When the comparison keeps the current location, subclasses are not notified. On the
            // first call BestLocation is null, so the result is always stored and reported, even
            // if it is null.
            if (this.BestLocation != null && this.BestLocation == newLocation) { return; }

            this.BestLocation = newLocation;
            this.LocationChanged(this.BestLocation);
        }

        public abstract void LocationChanged(Location location);

        public void OnLocationChanged(Location location)
        {
            this.DetermineBestLocation(location);
        }

        public void OnProviderDisabled(string provider)
        {
            // Clearing the best location lets the last-known fixes of the still-enabled providers
            // replace one that came from the lost provider.
            BestLocation = null;

            IList<string> providers = this.LocationMgr.GetProviders(true);
            if (providers == null)
            {
                return;
            }

            foreach (var providerName in providers)
            {
                if (providerName == LocationManager.PassiveProvider)
                {
                    continue;
                }

                var location = this.LocationMgr.GetLastKnownLocation(providerName);
                this.DetermineBestLocation(location);
            }
        }

        public void OnProviderEnabled(string provider)
        {
            // This is the same re-seeding as on disable, so the newly enabled provider's fix can
            // compete.
            BestLocation = null;

            IList<string> providers = this.LocationMgr.GetProviders(true);
            if (providers == null)
            {
                return;
            }

            foreach (var providerName in providers)
            {
                if (providerName == LocationManager.PassiveProvider)
                {
                    continue;
                }

                var location = this.LocationMgr.GetLastKnownLocation(providerName);
                this.DetermineBestLocation(location);
            }
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
        }
    }
}
