// Stand-in for Android.Runtime.JavaList<T> / JavaDictionary<K,V> (Mono.Android): Java collections, here plain .NET ones.
using System.Collections.Generic;

namespace Android.Runtime
{
	public class JavaList<T> : List<T>
	{
		public JavaList()
		{
		}

		public JavaList(IEnumerable<T> items) : base(items)
		{
		}
	}

	public class JavaDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public JavaDictionary()
		{
		}

		public JavaDictionary(IDictionary<TKey, TValue> items) : base(items)
		{
		}
	}
}
