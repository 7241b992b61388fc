// Stand-in phone's device inputs (no Android counterpart): what the device console's scan, nfc, gps, photo and sign commands feed in.
using System.Runtime.CompilerServices;
using Android.Locations;
using Android.Net;
using Android.Telephony;

namespace Android.Host
{
	public static partial class Device
	{
		// A QR code held to the scanner that the current activity runs.
		public static bool Scan(string text) => ZXing.Mobile.ZXingScannerFragment.Deliver(CurrentActivity, text);

		// The tag named TEXT held to the phone, for the current activity when it has NFC foreground dispatch on.
		public static bool Nfc(string text) => Android.Nfc.NfcAdapter.Present(CurrentActivity, text);

		// A GPS fix.
		public static void Gps(double lat, double lng) => ((LocationManager)GetSystemService("location")).Fix(lat, lng);

		// A picture in front of the open camera.
		public static bool Photo()
		{
			var camera = Android.Hardware.Camera.Opened;
			camera?.Photograph();
			return camera != null;
		}

		// A pen stroke on a signature pad.
		public static bool Sign(Android.Views.View signaturePad)
		{
			var canvas = (signaturePad as Xamarin.Controls.SignaturePadView)?.SignaturePadCanvas ?? signaturePad as Xamarin.Controls.SignaturePadCanvasView;
			if (canvas == null)
				return false;
			new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(canvas.AddStroke);
			return true;
		}

		// Registers the location, telephony and connectivity services (fresh ones for each device start).
#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void RegisterPeriphServices()
		{
			SystemServices["location"] = () => new LocationManager();
			SystemServices["phone"] = () => new TelephonyManager();
			SystemServices["connectivity"] = () => new ConnectivityManager();
		}
	}
}
