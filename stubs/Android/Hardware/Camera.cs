// Stand-in for Android.Hardware.Camera (Mono.Android): one back camera whose pictures are made by the device console's `photo`.
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;

namespace Android.Hardware
{
	public sealed class Camera : Java.Lang.Object
	{
		internal static Camera Opened;
		static int shots;

		Parameters parameters = new Parameters();
		byte[] readyPicture;
		IShutterCallback pendingShutter;
		IPictureCallback pendingJpeg;

		Camera() { }

		public static Camera Open() => Opened = new Camera();

		public void Release()
		{
			if (Opened == this)
				Opened = null;
		}

		public Parameters GetParameters() => (Parameters)parameters.MemberwiseCopy();

		public void SetParameters(Parameters value) => parameters = (Parameters)value.MemberwiseCopy();

		public void SetDisplayOrientation(int degrees) { }

		public void SetPreviewDisplay(ISurfaceHolder holder) { }

		/// <summary>
		/// The callback is ignored and no OnPreviewFrame ever arrives, unlike Android, where a set
		/// preview callback gets a frame for each preview frame while the preview runs.
		/// </summary>
		public void SetPreviewCallback(IPreviewCallback cb) { }

		public void StartPreview() { }

		public void StopPreview() { }

		/// <summary>
		/// The callback always reports success, unlike Android, which reports whether focusing
		/// actually succeeded.
		/// </summary>
		public void AutoFocus(IAutoFocusCallback cb) => Post(() => cb.OnAutoFocus(true, this));

		/// <summary>
		/// The raw callback is ignored and no picture comes until the console's `photo` runs.
		/// Calling this without StartPreview does not fail here.
		/// </summary>
		public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
		{
			(pendingShutter, pendingJpeg) = (shutter, jpeg);
			if (readyPicture != null)
				Deliver();
		}

		// The console's `photo`: the scene in front of the lens becomes a picture; a pending TakePicture gets it now, else the next one.
		internal void Photograph()
		{
			int n = ++shots, w = parameters.PictureSize.Width, h = parameters.PictureSize.Height;
			var pixels = new int[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					pixels[y * w + x] = ((x + y) / 16 + n) % 2 == 0 ? unchecked((int)0xFF000000) | (n * 53 % 256) << 16 | (x * 255 / w) << 8 | (y * 255 / h) : unchecked((int)0xFFFFFFFF);
			var exif = new Dictionary<string, string> { ["Orientation"] = (parameters.Rotation switch { 90 => 6, 180 => 3, 270 => 8, _ => 1 }).ToString() };
			readyPicture = ImageFile.Encode(w, h, pixels, exif);
			if (pendingJpeg != null || pendingShutter != null)
				Deliver();
		}

		void Deliver()
		{
			var (shutter, jpeg, data) = (pendingShutter, pendingJpeg, readyPicture);
			pendingShutter = null; pendingJpeg = null; readyPicture = null;
			Post(() =>
			{
				shutter?.OnShutter();
				jpeg?.OnPictureTaken(data, this);
			});
		}

		void Post(System.Action action) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
		{
			if (Opened == this) action();
		});

		public sealed class Parameters : Java.Lang.Object
		{
			internal Size PictureSize = new Size(640, 480);
			internal int Rotation;

			public IList<Size> SupportedPictureSizes { get; } = new List<Size> { new Size(640, 480), new Size(320, 240) };
			public IList<Size> SupportedPreviewSizes { get; } = new List<Size> { new Size(640, 480), new Size(320, 240) };
			public int JpegQuality { get; set; }
			public ImageFormatType PictureFormat { get; set; }

			public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);

			public void SetPreviewSize(int width, int height) { }

			public void SetRotation(int rotation) => Rotation = rotation;

			internal object MemberwiseCopy() => MemberwiseClone();
		}

		public sealed class Size : Java.Lang.Object
		{
			internal Size(int width, int height) { Width = width; Height = height; }

			public int Width { get; }
			public int Height { get; }
		}

		public interface IAutoFocusCallback
		{
			void OnAutoFocus(bool success, Camera camera);
		}

		public interface IPictureCallback
		{
			void OnPictureTaken(byte[] data, Camera camera);
		}

		public interface IShutterCallback
		{
			void OnShutter();
		}

		public interface IPreviewCallback
		{
			void OnPreviewFrame(byte[] data, Camera camera);
		}
	}
}
