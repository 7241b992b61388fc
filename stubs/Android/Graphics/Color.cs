// Stand-in for Android.Graphics.Color, Typeface, TypefaceStyle, PaintFlags, Format, ImageFormatType, Rect, Point (Mono.Android).
using System;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb) { this.argb = argb; }

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
		public static Color Transparent => new Color(0);

		public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));

		public int ToArgb() => argb;

		public static implicit operator int(Color color) => color.argb;

		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class Typeface : Java.Lang.Object
	{
		readonly string name;

		Typeface(string name) { this.name = name; }

		public static Typeface Default { get; } = new Typeface("default");
		public static Typeface DefaultBold { get; } = new Typeface("default-bold");
		public static Typeface SansSerif { get; } = new Typeface("sans-serif");

		public override string ToString() => name;
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	[Flags]
	public enum PaintFlags { UnderlineText = 8 }

	public enum Format { Unknown = 0, Opaque = -1, Rgba8888 = 1, Rgb565 = 4 }

	public enum ImageFormatType { Unknown = 0, Jpeg = 256 }

	public class Rect : Java.Lang.Object
	{
		public Rect() { }

		public Rect(int left, int top, int right, int bottom) => Set(left, top, right, bottom);

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public bool Contains(Rect r) => Left < Right && Top < Bottom && Left <= r.Left && Top <= r.Top && Right >= r.Right && Bottom >= r.Bottom;
	}

	public class Point : Java.Lang.Object
	{
		public int X { get; set; }
		public int Y { get; set; }
	}
}
