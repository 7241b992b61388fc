// Stand-in for Java.IO.File / FileOutputStream / OutputStream (Mono.Android): paths and streams on the host file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

		public static string Separator => "/";
		public string AbsolutePath { get; }
		public string Name => System.IO.Path.GetFileName(AbsolutePath.TrimEnd('/'));
		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

		public bool Mkdir()
		{
			if (Exists() || !Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath))) return false;
			Directory.CreateDirectory(AbsolutePath);
			return true;
		}

		public bool CreateNewFile()
		{
			if (Exists()) return false;
			System.IO.File.WriteAllBytes(AbsolutePath, new byte[0]);
			return true;
		}

		public bool Delete()
		{
			if (System.IO.File.Exists(AbsolutePath)) System.IO.File.Delete(AbsolutePath);
			else if (Directory.Exists(AbsolutePath) && !Directory.EnumerateFileSystemEntries(AbsolutePath).Any()) Directory.Delete(AbsolutePath);
			else return false;
			return true;
		}

		/// <summary>
		/// Entries come sorted by path here, unlike Java, which returns them in no guaranteed
		/// order.
		/// </summary>
		public File[] ListFiles() => Directory.Exists(AbsolutePath) ? Directory.EnumerateFileSystemEntries(AbsolutePath).OrderBy(p => p).Select(p => new File(p)).ToArray() : null;
		public override string ToString() => AbsolutePath;
	}

	public interface ICloseable
	{
		void Close();
	}

	public abstract class OutputStream : Java.Lang.Object, ICloseable
	{
		public abstract void Write(byte[] buffer);
		public virtual void Close() { }
	}

	public class FileOutputStream : OutputStream
	{
		private readonly FileStream stream;
		public FileOutputStream(File file) => stream = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);
		public override void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
		public override void Close() => stream.Dispose();
		public override void Dispose() => stream.Dispose();
	}
}
