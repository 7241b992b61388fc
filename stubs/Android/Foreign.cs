// Stand-in placeholders for Android.Net.Uri and Android.Graphics types (Mono.Android) that the core's signatures name;
// the peripheral stand-in part owns these namespaces and replaces this file when it lands.
namespace Android.Net
{
	public partial class Uri : Java.Lang.Object
	{
		private readonly string text;
		private Uri(string text) => this.text = text;
		public static Uri Parse(string uriString) => new Uri(uriString);
		public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
		public override string ToString() => text;
	}
}

namespace Android.Graphics
{
	public partial struct Color
	{
		public Color(int argb) => ToArgb = argb;
		public int ToArgb { get; }
		public static implicit operator int(Color c) => c.ToArgb;
		public static Color Rgb(int r, int g, int b) => new Color(unchecked((int)0xff000000) | (r << 16) | (g << 8) | b);
		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(-1);
		public static Color Red => new Color(unchecked((int)0xffff0000));
		public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));
		public static Color Transparent => new Color(0);
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	[System.Flags]
	public enum PaintFlags { UnderlineText = 8 }

	public partial class Typeface : Java.Lang.Object
	{
		public static Typeface DefaultBold => new Typeface();
		public static Typeface SansSerif => new Typeface();
	}

	public partial class Bitmap : Java.Lang.Object
	{
	}

	public partial class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left, Top, Right, Bottom;
		public bool Contains(Rect r) => Left < Right && Top < Bottom && Left <= r.Left && Top <= r.Top && Right >= r.Right && Bottom >= r.Bottom;
	}

	public partial class Point : Java.Lang.Object
	{
		public int X { get; set; }
		public int Y { get; set; }
	}

	public enum Format { Unknown = 0 }
}

namespace Android.Graphics.Drawables
{
	public partial class Drawable : Java.Lang.Object
	{
	}
}

namespace Android.Graphics.Drawables
{
	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Android.Graphics.Bitmap bitmap) => Bitmap = bitmap;
		public Android.Graphics.Bitmap Bitmap { get; }
	}
}
