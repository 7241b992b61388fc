// Stand-in for Android.Gms.Maps.Model (Google Play services maps): markers, lines and camera positions as plain values.
using System.Collections.Generic;

namespace Android.Gms.Maps.Model
{
	public sealed class CameraPosition : Java.Lang.Object
	{
		public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
		{
			// This stub checks nothing, where the real constructor rejects a null target or a tilt
			// outside 0 to 90 and brings the bearing into [0, 360).
			Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing;
		}

		public LatLng Target { get; }
		public float Zoom { get; }
		public float Tilt { get; }
		public float Bearing { get; }

		public static Builder InvokeBuilder() => new Builder();

		public sealed class Builder : Java.Lang.Object
		{
			LatLng target;
			float zoom, tilt, bearing;

			public Builder Target(LatLng location) { target = location; return this; }
			public Builder Zoom(float value) { zoom = value; return this; }
			public Builder Tilt(float value) { tilt = value; return this; }
			public Builder Bearing(float value) { bearing = value; return this; }

			public CameraPosition Build() => new CameraPosition(target, zoom, tilt, bearing);
		}
	}

	public sealed class MarkerOptions : Java.Lang.Object
	{
		public LatLng Position { get; private set; }
		public string Title { get; private set; }
		public BitmapDescriptor Icon { get; private set; }

		public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
		public MarkerOptions SetTitle(string title) { Title = title; return this; }
		public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
	}

	public sealed class Marker : Java.Lang.Object
	{
		internal Marker(LatLng position, string title) { Position = position; Title = title; }

		public LatLng Position { get; }
		public string Title { get; }
	}

	public sealed class PolylineOptions : Java.Lang.Object
	{
		public IList<LatLng> Points { get; } = new List<LatLng>();
		public float Width { get; private set; } = 10;
		public int Color { get; private set; } = unchecked((int)0xFF000000);

		public PolylineOptions Add(LatLng point) { Points.Add(point); return this; }
		public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
		public PolylineOptions InvokeColor(int color) { Color = color; return this; }
	}

	public sealed class Polyline : Java.Lang.Object
	{
		internal Polyline(IList<LatLng> points, float width, int color) { Points = points; Width = width; Color = color; }

		public IList<LatLng> Points { get; }
		public float Width { get; }
		public int Color { get; }
	}

	public sealed class BitmapDescriptor : Java.Lang.Object
	{
	}

	public static class BitmapDescriptorFactory
	{
		public const float HueGreen = 120;

		/// <summary>
		/// The hue is ignored here and all descriptors are alike, where the real factory tints the
		/// default marker with it.
		/// </summary>
		public static BitmapDescriptor DefaultMarker(float hue) => new BitmapDescriptor();
	}
}
