// Stand-in for ZXing.Mobile.ZXingScannerFragment and MobileBarcodeScanningOptions (ZXing.Net.Mobile): codes come from the device console's `scan TEXT`.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public IEnumerable<BarcodeFormat> PossibleFormats { get; set; }
		public bool? TryHarder { get; set; }
	}

	public class ZXingScannerFragment : AndroidX.Fragment.App.Fragment
	{
		static readonly List<ZXingScannerFragment> Scanning = new List<ZXingScannerFragment>();
		Action<Result> callback;
		MobileBarcodeScanningOptions options;

		public void StartScanning(Action<Result> scanResultHandler, MobileBarcodeScanningOptions options = null)
		{
			lock (Scanning)
			{
				(callback, this.options) = (scanResultHandler, options);
				Scanning.Remove(this);
				Scanning.Add(this);
			}
		}

		public void StopScanning()
		{
			lock (Scanning)
				Scanning.Remove(this);
		}

		// The console's `scan TEXT`: the QR code TEXT goes to the scanner last started in the current activity, which keeps scanning.
		internal static bool Deliver(Android.App.Activity current, string text)
		{
			ZXingScannerFragment scanner;
			lock (Scanning)
				scanner = Scanning.LastOrDefault(f => f.Activity == current && (f.options?.PossibleFormats == null || f.options.PossibleFormats.Contains(BarcodeFormat.QR_CODE)));
			if (scanner == null)
				return false;
			var handler = scanner.callback;
			var result = new Result(text, System.Text.Encoding.UTF8.GetBytes(text), Array.Empty<ResultPoint>(), BarcodeFormat.QR_CODE);
			new Handler(Looper.MainLooper).Post(() => handler(result));
			return true;
		}
	}
}
