// Stand-in for Android.OS.Bundle / Build / IParcelable / IBinder (Mono.Android): a typed key/value map and the device build.
using System;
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

		public int Size() => values.Count;
		public bool IsEmpty => values.Count == 0;
		public ICollection<string> KeySet() => values.Keys;
		public bool ContainsKey(string key) => values.ContainsKey(key);
		public void Remove(string key) => values.Remove(key);
		public void Clear() => values.Clear();
		public void PutAll(Bundle other)
		{
			foreach (var kv in other.values) values[kv.Key] = kv.Value;
		}

		internal object GetRaw(string key) => values.TryGetValue(key, out var v) ? v : null;
		internal void PutRaw(string key, object value) => values[key] = value;
		private T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

		public Java.Lang.Object Get(string key) => GetRaw(key) switch { null => null, Java.Lang.Object o => o, string s => s, var v => new Java.Lang.Object.Boxed(v) };
		public void PutString(string key, string value) => values[key] = value;
		public string GetString(string key) => Get<string>(key, null);
		public string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public void PutInt(string key, int value) => values[key] = value;
		public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public void PutLong(string key, long value) => values[key] = value;
		public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
		public void PutBoolean(string key, bool value) => values[key] = value;
		public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
		public void PutDouble(string key, double value) => values[key] = value;
		public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
		public void PutFloat(string key, float value) => values[key] = value;
		public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
		public void PutStringArray(string key, string[] value) => values[key] = value;
		public string[] GetStringArray(string key) => Get<string[]>(key, null);
		public void PutStringArrayList(string key, IList<string> value) => values[key] = value;
		public IList<string> GetStringArrayList(string key) => Get<IList<string>>(key, null);
		public void PutIntArray(string key, int[] value) => values[key] = value;
		public int[] GetIntArray(string key) => Get<int[]>(key, null);
		public void PutParcelable(string key, IParcelable value) => values[key] = value;
		public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
		public void PutBundle(string key, Bundle value) => values[key] = value;
		public Bundle GetBundle(string key) => Get<Bundle>(key, null);
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		Tiramisu = 33
	}

	public class Build : Java.Lang.Object
	{
		public static string Manufacturer => "Stand-in";
		public static string Model => "Stand-in phone";
		public static string Brand => "Stand-in";
		public static string Device => "standin";
		public static string Product => "standin";

		public class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
			public static string Release => "13";
			public static int Sdk => 33;
		}
	}
}
