// Stand-in for Android.Locations (Mono.Android): LocationManager, Location, ILocationListener; fixes come from the device console's `gps`.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Locations
{
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		public const string PassiveProvider = "passive";

		readonly Dictionary<string, Location> lastKnown = new Dictionary<string, Location>();
		readonly List<(string Provider, ILocationListener Listener)> requests = new List<(string, ILocationListener)>();
		readonly List<(string Provider, ILocationListener Listener)> singles = new List<(string, ILocationListener)>();

		/// <summary>
		/// The enabledOnly argument is ignored: the same three providers always come back, whatever
		/// the device has enabled.
		/// </summary>
		public IList<string> GetProviders(bool enabledOnly) => new List<string> { GpsProvider, NetworkProvider, PassiveProvider };

		public bool IsProviderEnabled(string provider) => GetProviders(false).Contains(provider);

		public Location GetLastKnownLocation(string provider)
		{
			lock (requests)
				return provider == PassiveProvider ? lastKnown.Values.OrderBy(l => l.Time).LastOrDefault() : lastKnown.GetValueOrDefault(provider);
		}

		/// <summary>
		/// The minimum time and distance are ignored, so every console `gps` fix reaches the
		/// listener.
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			lock (requests)
				if (!requests.Contains((provider, listener)))
					requests.Add((provider, listener));
		}

		// A single update goes to the listener with the next fix of its provider, then the request ends.
		public void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
		{
			// The looper argument is ignored, and the update is always posted to the main looper.
			lock (requests)
				if (!singles.Contains((provider, listener)))
					singles.Add((provider, listener));
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (requests)
			{
				requests.RemoveAll(r => r.Listener == listener);
				singles.RemoveAll(r => r.Listener == listener);
			}
		}

		internal void Fix(double latitude, double longitude)
		{
			var location = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			List<ILocationListener> listeners;
			lock (requests)
			{
				lastKnown[GpsProvider] = location;
				listeners = requests.Concat(singles).Where(r => r.Provider == GpsProvider || r.Provider == PassiveProvider).Select(r => r.Listener).Distinct().ToList();
			}
			new Handler(Looper.MainLooper).Post(() =>
			{
				foreach (var listener in listeners)
				{
					bool listening;
					lock (requests)
						listening = singles.RemoveAll(r => r.Listener == listener && (r.Provider == GpsProvider || r.Provider == PassiveProvider)) > 0 || requests.Any(r => r.Listener == listener);
					if (listening)
						listener.OnLocationChanged(location);
				}
			});
		}
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }

		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		public long Time { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }
}
