// Stand-in for the image codecs behind Android.Graphics.Bitmap (Mono.Android): every image is written and read as a plain RGBA PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Android.Graphics
{
	internal static class ImageFile
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static readonly uint[] CrcTable = BuildCrcTable();

		public static byte[] Encode(int width, int height, int[] argb, IDictionary<string, string> text = null)
		{
			var raw = new byte[(width * 4 + 1) * height];
			for (int y = 0, o = 0; y < height; y++)
			{
				raw[o++] = 0;
				for (int x = 0; x < width; x++)
				{
					var p = argb[y * width + x];
					raw[o++] = (byte)(p >> 16); raw[o++] = (byte)(p >> 8); raw[o++] = (byte)p; raw[o++] = (byte)(p >> 24);
				}
			}
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
				z.Write(raw, 0, raw.Length);
			var png = new MemoryStream();
			png.Write(Signature);
			var header = new byte[13];
			WriteInt(header, 0, width); WriteInt(header, 4, height);
			header[8] = 8; header[9] = 6;
			WriteChunk(png, "IHDR", header);
			if (text != null)
				foreach (var pair in text)
					WriteChunk(png, "tEXt", Encoding.Latin1.GetBytes(pair.Key + "\0" + pair.Value));
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", Array.Empty<byte>());
			return png.ToArray();
		}

		// Reads a PNG (8-bit RGB or RGBA, not interlaced) and its text entries; bytes after IEND are ignored.
		public static bool TryDecode(byte[] data, int offset, int length, bool boundsOnly, out int width, out int height, out int[] argb, out Dictionary<string, string> text)
		{
			width = height = 0; argb = null; text = new Dictionary<string, string>();
			int end = offset + length, pos = offset + 8, colourType = 0;
			if (length < 8 || !data.AsSpan(offset, 8).SequenceEqual(Signature))
				return false;
			var packed = new MemoryStream();
			while (pos + 8 <= end)
			{
				int size = ReadInt(data, pos);
				var type = Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (size < 0 || body + size > end)
					return false;
				if (type == "IHDR")
				{
					width = ReadInt(data, body); height = ReadInt(data, body + 4); colourType = data[body + 9];
					// Other bit depths, grey, palette and interlaced images are refused here,
					// though Android's decoder reads them.
					if (data[body + 8] != 8 || (colourType != 2 && colourType != 6) || data[body + 12] != 0)
						return false;
				}
				else if (type == "tEXt")
				{
					var s = Encoding.Latin1.GetString(data, body, size);
					int zero = s.IndexOf('\0');
					if (zero > 0) text[s.Substring(0, zero)] = s.Substring(zero + 1);
				}
				else if (type == "IDAT" && !boundsOnly)
					packed.Write(data, body, size);
				else if (type == "IEND")
					break;
				pos = body + size + 4;
			}
			if (width <= 0 || height <= 0 || boundsOnly)
				return width > 0 && height > 0;
			int bpp = colourType == 6 ? 4 : 3, stride = width * bpp;
			var raw = new byte[(stride + 1) * height];
			packed.Position = 0;
			using (var z = new ZLibStream(packed, CompressionMode.Decompress))
			{
				int read = 0, n;
				while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
				if (read < raw.Length) return false;
			}
			argb = new int[width * height];
			var prev = new byte[stride];
			var line = new byte[stride];
			for (int y = 0; y < height; y++)
			{
				int row = y * (stride + 1), filter = raw[row];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0, v = raw[row + 1 + i];
					line[i] = (byte)(filter switch { 1 => v + a, 2 => v + b, 3 => v + (a + b) / 2, 4 => v + Paeth(a, b, c), _ => v });
				}
				for (int x = 0; x < width; x++)
				{
					int i = x * bpp;
					argb[y * width + x] = (bpp == 4 ? line[i + 3] : 255) << 24 | line[i] << 16 | line[i + 1] << 8 | line[i + 2];
				}
				(prev, line) = (line, prev);
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			var head = new byte[8];
			WriteInt(head, 0, body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head);
			s.Write(body);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8; i++) crc = CrcTable[(crc ^ head[i]) & 255] ^ (crc >> 8);
			foreach (var b in body) crc = CrcTable[(crc ^ b) & 255] ^ (crc >> 8);
			var tail = new byte[4];
			WriteInt(tail, 0, (int)~crc);
			s.Write(tail);
		}

		static uint[] BuildCrcTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static int ReadInt(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
	}
}
