// Stand-in for Java.Lang.Object (Mono.Android): the base of Java-backed types; here a plain .NET object.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle => IntPtr.Zero;

		public virtual void Dispose()
		{
		}
	}
}
