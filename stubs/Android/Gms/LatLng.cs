// Stand-in for Android.Gms.Maps.Model.LatLng (Xamarin.GooglePlayServices.Maps): a latitude/longitude pair.
namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		public LatLng(double latitude, double longitude)
		{
			// Unlike the real LatLng, latitude is not clamped to ±90 and longitude is not wrapped
			// into [-180, 180).
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }

		public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
	}
}
