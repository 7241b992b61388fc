// Stand-in for Java.IO.File / FileOutputStream / OutputStream (Mono.Android): paths and streams on the host file system.
using System.IO;
using System.Linq;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);
		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
		public File(File parent, string child) : this(parent.AbsolutePath, child) { }

		public static string Separator => "/";
		public static char SeparatorChar => '/';
		public string AbsolutePath { get; }
		public string Path => AbsolutePath;
		public string CanonicalPath => AbsolutePath;
		public string Name => System.IO.Path.GetFileName(AbsolutePath.TrimEnd('/'));
		public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
		public File ParentFile => Parent == null ? null : new File(Parent);
		public bool IsDirectory => Directory.Exists(AbsolutePath);
		public bool IsFile => System.IO.File.Exists(AbsolutePath);
		public bool Exists() => IsFile || IsDirectory;
		public long Length() => IsFile ? new FileInfo(AbsolutePath).Length : 0;
		public bool Mkdir() => Mkdirs();
		public bool Mkdirs()
		{
			if (Exists()) return false;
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
			if (IsFile) System.IO.File.Delete(AbsolutePath);
			else if (IsDirectory && !Directory.EnumerateFileSystemEntries(AbsolutePath).Any()) Directory.Delete(AbsolutePath);
			else return false;
			return true;
		}
		public File[] ListFiles() => IsDirectory ? Directory.EnumerateFileSystemEntries(AbsolutePath).OrderBy(p => p).Select(p => new File(p)).ToArray() : null;
		public string[] List() => ListFiles()?.Select(f => f.Name).ToArray();
		public override string ToString() => AbsolutePath;
	}

	public interface ICloseable
	{
		void Close();
	}

	public abstract class OutputStream : Java.Lang.Object, ICloseable
	{
		public abstract void Write(int b);
		public virtual void Write(byte[] buffer) => Write(buffer, 0, buffer.Length);
		public virtual void Write(byte[] buffer, int offset, int count)
		{
			for (var i = 0; i < count; i++) Write(buffer[offset + i]);
		}
		public virtual void Flush() { }
		public virtual void Close() { }
	}

	public class FileOutputStream : OutputStream
	{
		private readonly FileStream stream;
		public FileOutputStream(File file) : this(file.AbsolutePath) { }
		public FileOutputStream(string path) => stream = new FileStream(path, FileMode.Create, FileAccess.Write);
		public override void Write(int b) => stream.WriteByte((byte)b);
		public override void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
		public override void Flush() => stream.Flush();
		public override void Close() => stream.Dispose();
		public override void Dispose() => stream.Dispose();
	}
}
