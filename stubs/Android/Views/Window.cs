// Stand-in for Android.Views windows, display, themes and surfaces (Mono.Android).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum WindowFeatures
	{
		NoTitle = 1
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2,
		AdjustResize = 16,
		AdjustPan = 32
	}

	public enum SurfaceOrientation
	{
		Rotation0 = 0,
		Rotation90 = 1,
		Rotation180 = 2,
		Rotation270 = 3
	}

	public enum SurfaceType
	{
		PushBuffers = 3
	}

	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		public int ThemeResId { get; private set; }
		/// <summary>
		/// This stub only records the id; Android also applies the theme to the context.
		/// </summary>
		public virtual void SetTheme(int resid) => ThemeResId = resid;
	}

	public class Window : Java.Lang.Object
	{
		private readonly Android.App.Activity activity;
		internal Window(Android.App.Activity activity) => this.activity = activity;

		public WindowManagerFlags Flags { get; private set; }
		public View DecorView => activity.ContentView;
		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		internal static readonly WindowManager Instance = new WindowManager();
		public Display DefaultDisplay { get; } = new Display();
	}

	public class Display : Java.Lang.Object
	{
		private DisplayMetrics Metrics => Android.Content.Res.Resources.Instance.DisplayMetrics;
		public int Width => Metrics.WidthPixels;
		public int Height => Metrics.HeightPixels;
		/// <summary>
		/// This stub always gives Rotation0, while Android reports the display's current rotation.
		/// </summary>
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
		public void GetSize(Android.Graphics.Point outSize)
		{
			outSize.X = Width;
			outSize.Y = Height;
		}
	}

	public interface ISurfaceHolderCallback
	{
		void SurfaceCreated(ISurfaceHolder holder);
		void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	public interface ISurfaceHolder
	{
		void AddCallback(ISurfaceHolderCallback callback);
		void RemoveCallback(ISurfaceHolderCallback callback);
		void SetKeepScreenOn(bool screenOn);
		void SetType(SurfaceType type);
	}

	public class SurfaceView : View
	{
		private readonly SurfaceHolder holder = new SurfaceHolder();

		public SurfaceView(Context context) : base(context) { }
		public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected SurfaceView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ISurfaceHolder Holder => holder;
		internal IReadOnlyList<ISurfaceHolderCallback> Callbacks => holder.Callbacks;

		private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
		{
			public readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
			public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
			public void RemoveCallback(ISurfaceHolderCallback callback) => Callbacks.Remove(callback);
			/// <summary>
			/// Both calls do nothing in this stub; on Android, SetKeepScreenOn keeps the screen on
			/// while the surface is shown.
			/// </summary>
			public void SetKeepScreenOn(bool screenOn) { }
			public void SetType(SurfaceType type) { }
		}
	}
}
