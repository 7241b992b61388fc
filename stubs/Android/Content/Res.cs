// Stand-in for Android.Content.Res (Mono.Android): the app's resources and the phone's configuration.
using System;
using Android.Host;

namespace Android.Content.Res
{
	[Flags]
	public enum ScreenLayout
	{
		SizeUndefined = 0,
		SizeSmall = 1,
		SizeNormal = 2,
		SizeLarge = 3,
		SizeXlarge = 4,
		SizeMask = 15
	}

	public class Configuration : Java.Lang.Object
	{
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public class NotFoundException : Java.Lang.Exception
		{
			public NotFoundException(string message) : base(message) { }
		}

		public Configuration Configuration { get; } = new Configuration();
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		public string GetString(int id) => ResourceTable.String(id);
		public string GetText(int id) => GetString(id);

		public string[] GetStringArray(int id)
		{
			var name = ResourceTable.EntryName(id);
			return name != null && ResourceTable.Arrays.TryGetValue(name, out var items) ? (string[])items.Clone() : throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
		}

		public Android.Graphics.Color GetColor(int id)
		{
			var name = ResourceTable.EntryName(id);
			return name != null && ResourceTable.Colors.TryGetValue(name, out var c) ? new Android.Graphics.Color(c) : throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
		}

		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();
		public string GetResourceEntryName(int id) => ResourceTable.EntryName(id)?.Replace("android:", "") ?? throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
	}
}
