// Stand-in for Android.Gms.Maps (Google Play services maps): a map that records its camera, markers and lines.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;

namespace Android.Gms.Maps
{
	public sealed class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;

		public int MapType { get; set; } = MapTypeNormal;
		public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
		public IList<Marker> Markers { get; } = new List<Marker>();
		public IList<Polyline> Polylines { get; } = new List<Polyline>();

		public Marker AddMarker(MarkerOptions options)
		{
			// The options' icon is dropped, so markers keep only position and title.
			var marker = new Marker(options.Position, options.Title);
			Markers.Add(marker);
			return marker;
		}

		public Polyline AddPolyline(PolylineOptions options)
		{
			var line = new Polyline(options.Points.ToList(), options.Width, options.Color);
			Polylines.Add(line);
			return line;
		}

		public void MoveCamera(CameraUpdate update) => CameraPosition = update.Position;

		/// <summary>
		/// This sets the camera at once, where the real map moves there over an animation.
		/// </summary>
		public void AnimateCamera(CameraUpdate update) => CameraPosition = update.Position;

		public override string ToString() => $"map camera {CameraPosition.Target} zoom {CameraPosition.Zoom}; markers: "
			+ string.Join(", ", Markers.Select(m => $"{m.Title} {m.Position}")) + "; lines: " + string.Join(", ", Polylines.Select(l => l.Points.Count + " points"));
	}

	public interface IOnMapReadyCallback
	{
		void OnMapReady(GoogleMap googleMap);
	}

	public class SupportMapFragment : AndroidX.Fragment.App.Fragment
	{
		readonly GoogleMap map = new GoogleMap();

		// like the real one, a frame holding the map's view
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var frame = new Android.Widget.FrameLayout(Context);
			frame.AddView(new MapView(Context, map));
			return frame;
		}

		public void GetMapAsync(IOnMapReadyCallback callback) => new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(map));
	}

	public class MapView : View
	{
		readonly GoogleMap map;

		internal MapView(Context context, GoogleMap map) : base(context) { this.map = map; }

		public override string ToString() => map.ToString();
	}

	public sealed class CameraUpdate : Java.Lang.Object
	{
		internal CameraUpdate(CameraPosition position) { Position = position; }

		internal CameraPosition Position { get; }
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);

		public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(new CameraPosition(latLng, zoom, 0, 0));
	}
}
