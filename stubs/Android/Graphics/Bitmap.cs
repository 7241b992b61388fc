// Stand-in for Android.Graphics.Bitmap, BitmapFactory and Matrix (Mono.Android): pixels kept in an ARGB buffer, files written as PNG.
using System;
using System.IO;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		internal readonly int[] Pixels;

		internal Bitmap(int width, int height, int[] pixels = null)
		{
			Width = width;
			Height = height;
			Pixels = pixels ?? new int[width * height];
		}

		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled { get; private set; }

		public void Recycle() => IsRecycled = true;

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (IsRecycled)
				throw new InvalidOperationException("Can't compress a recycled bitmap");
			// Format and quality are ignored, so the same ImageFile encoding is written whatever
			// is asked, where Android writes JPEG at the given quality for Jpeg.
			stream.Write(ImageFile.Encode(Width, Height, Pixels));
			return true;
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var dst = new Bitmap(dstWidth, dstHeight);
			// This uses nearest-neighbour sampling whatever filter says, where Android smooths
			// with bilinear filtering when filter is true.
			for (int y = 0; y < dstHeight; y++)
				for (int x = 0; x < dstWidth; x++)
					dst.Pixels[y * dstWidth + x] = src.Pixels[(int)((long)y * src.Height / dstHeight) * src.Width + (int)((long)x * src.Width / dstWidth)];
			return dst;
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (var (cx, cy) in new[] { (0, 0), (width, 0), (0, height), (width, height) })
			{
				var (px, py) = m.Map(cx, cy);
				minX = Math.Min(minX, px); maxX = Math.Max(maxX, px); minY = Math.Min(minY, py); maxY = Math.Max(maxY, py);
			}
			var dst = new Bitmap((int)Math.Round(maxX - minX), (int)Math.Round(maxY - minY));
			for (int j = 0; j < dst.Height; j++)
				for (int i = 0; i < dst.Width; i++)
				{
					var (sx, sy) = m.Unmap(minX + i + 0.5, minY + j + 0.5);
					int u = (int)Math.Floor(sx), v = (int)Math.Floor(sy);
					if (u >= 0 && v >= 0 && u < width && v < height)
						dst.Pixels[j * dst.Width + i] = source.Pixels[(y + v) * source.Width + x + u];
				}
			return dst;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			var data = File.Exists(pathName) ? File.ReadAllBytes(pathName) : null;
			return data == null ? null : DecodeByteArray(data, 0, data.Length, opts);
		}

		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			var memory = new MemoryStream();
			stream.CopyTo(memory);
			return DecodeByteArray(memory.GetBuffer(), 0, (int)memory.Length, opts);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			bool boundsOnly = opts != null && opts.InJustDecodeBounds;
			if (!ImageFile.TryDecode(data, offset, Math.Min(length, data.Length - offset), boundsOnly, out var width, out var height, out var pixels, out _))
			{
				if (opts != null) opts.OutWidth = opts.OutHeight = -1;
				return null;
			}
			int sample = 1;
			while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
			int w = Math.Max(1, width / sample), h = Math.Max(1, height / sample);
			if (opts != null) { opts.OutWidth = w; opts.OutHeight = h; }
			if (boundsOnly)
				return null;
			var bitmap = new Bitmap(width, height, pixels);
			return sample == 1 ? bitmap : Bitmap.CreateScaledBitmap(bitmap, w, h, false);
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}
	}

	public class Matrix : Java.Lang.Object
	{
		double a = 1, b, c, d = 1;

		public void SetRotate(float degrees)
		{
			double r = degrees * Math.PI / 180, cos = Math.Round(Math.Cos(r), 12), sin = Math.Round(Math.Sin(r), 12);
			(a, b, c, d) = (cos, -sin, sin, cos);
		}

		public void SetScale(float sx, float sy) => (a, b, c, d) = (sx, 0, 0, sy);

		public bool PostScale(float sx, float sy)
		{
			(a, b, c, d) = (a * sx, b * sx, c * sy, d * sy);
			return true;
		}

		internal (double, double) Map(double x, double y) => (a * x + b * y, c * x + d * y);

		internal (double, double) Unmap(double x, double y)
		{
			double det = a * d - b * c;
			return ((d * x - b * y) / det, (a * y - c * x) / det);
		}
	}
}
