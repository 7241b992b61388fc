// Stand-in for the Java.Lang types the app names (Mono.Android): strings, throwables, threads.
using System;

namespace Java.Lang
{
	public interface ICharSequence : System.Collections.Generic.IEnumerable<char>
	{
		int Length();
		string ToString();
	}

	public sealed class String : Object, ICharSequence
	{
		private readonly string value;
		public String(string value) => this.value = value ?? "";
		public int Length() => value.Length;
		public override string ToString() => value;
		public override bool Equals(object obj) => obj is String s && s.value == value;
		public override int GetHashCode() => value.GetHashCode();
		public System.Collections.Generic.IEnumerator<char> GetEnumerator() => value.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => value.GetEnumerator();
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception inner) : base(message, inner) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class Error : Throwable
	{
		public Error() { }
		public Error(string message) : base(message) { }
	}

	public class NoSuchMethodError : Error
	{
	}

	public class Thread : Object
	{
		public interface IUncaughtExceptionHandler
		{
			void UncaughtException(Thread thread, Throwable ex);
		}

		public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
	}
}
