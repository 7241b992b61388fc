// Stand-in for Android.Media.ExifInterface and Orientation (Mono.Android): attributes kept as text entries of the stand-in image file.
using System.Collections.Generic;
using System.IO;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

		public ExifInterface(string filename)
		{
			var data = File.ReadAllBytes(filename);
			Android.Graphics.ImageFile.TryDecode(data, 0, data.Length, true, out _, out _, out _, out attributes);
		}

		public int GetAttributeInt(string tag, int defaultValue) => attributes.TryGetValue(tag, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
	}

	public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }
}
