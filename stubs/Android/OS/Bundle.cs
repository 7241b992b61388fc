// Stand-in for Android.OS.Bundle / Build / IParcelable / IBinder (Mono.Android): a key/value map and the device build.
using System.Collections.Generic;

namespace Android.OS
{
	public interface IParcelable
	{
	}

	public interface IBinder
	{
	}

	public sealed partial class Bundle : IParcelable
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other)
		{
			if (other != null) PutAll(other);
		}

		public bool ContainsKey(string key) => values.ContainsKey(key);
		public void Remove(string key) => values.Remove(key);
		public void PutAll(Bundle other)
		{
			foreach (var kv in other.values) values[kv.Key] = kv.Value;
		}

		internal object GetRaw(string key) => values.TryGetValue(key, out var v) ? v : null;
		internal void PutRaw(string key, object value) => values[key] = value;
	}

	public class Build : Java.Lang.Object
	{
		public class VERSION : Java.Lang.Object
		{
			/// <summary>
			/// Fixed at Tiramisu (33) here; on a real device it returns that device's API level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
		}
	}

	public enum BuildVersionCodes
	{
		O = 26,
		Tiramisu = 33
	}
}
