// Stand-in for Android.Content.ISharedPreferences (Mono.Android): key/value settings persisted as JSON in the data folder's shared_prefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.Content
{
	public interface ISharedPreferences
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
		ICollection<string> GetStringSet(string key, ICollection<string> defValues);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
		ISharedPreferencesEditor Remove(string key);
	}

	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		private static readonly Dictionary<string, SharedPreferences> Open = new Dictionary<string, SharedPreferences>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly string path;

		private SharedPreferences(string name)
		{
			path = Path.Combine(Android.Host.Device.Folder("shared_prefs").AbsolutePath, name + ".json");
			if (!File.Exists(path)) return;
			foreach (var p in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject())
			{
				var type = p.Value[0].GetString();
				var v = p.Value[1];
				values[p.Name] = type switch
				{
					"bool" => v.GetBoolean(),
					"int" => v.GetInt32(),
					"long" => v.GetInt64(),
					"float" => v.GetSingle(),
					"set" => v.EnumerateArray().Select(e => e.GetString()).ToList(),
					_ => (object)v.GetString()
				};
			}
		}

		internal static SharedPreferences Get(string name)
		{
			lock (Open)
			{
				if (!Open.TryGetValue(name, out var prefs)) Open[name] = prefs = new SharedPreferences(name);
				return prefs;
			}
		}

		internal static void Reset()
		{
			lock (Open) Open.Clear();
		}

		public IDictionary<string, object> All
		{
			get { lock (values) return new Dictionary<string, object>(values); }
		}

		public bool Contains(string key)
		{
			lock (values) return values.ContainsKey(key);
		}

		private T Read<T>(string key, T defValue)
		{
			lock (values)
			{
				if (!values.TryGetValue(key, out var v) || v == null) return defValue;
				// A value stored as another type is converted here (an int read with GetLong gives
				// a long), where Android throws ClassCastException.
				return v is T t ? t : (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
		public float GetFloat(string key, float defValue) => Read(key, defValue);
		public int GetInt(string key, int defValue) => Read(key, defValue);
		public long GetLong(string key, long defValue) => Read(key, defValue);
		public string GetString(string key, string defValue) => Read(key, defValue);
		public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Read(key, defValues);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		private void Save()
		{
			using var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
			{
				w.WriteStartObject();
				foreach (var kv in values)
				{
					w.WriteStartArray(kv.Key);
					switch (kv.Value)
					{
						case bool b: w.WriteStringValue("bool"); w.WriteBooleanValue(b); break;
						case int i: w.WriteStringValue("int"); w.WriteNumberValue(i); break;
						case long l: w.WriteStringValue("long"); w.WriteNumberValue(l); break;
						case float f: w.WriteStringValue("float"); w.WriteNumberValue(f); break;
						case ICollection<string> set:
							w.WriteStringValue("set");
							w.WriteStartArray();
							foreach (var s in set) w.WriteStringValue(s);
							w.WriteEndArray();
							break;
						default: w.WriteStringValue("string"); w.WriteStringValue(kv.Value.ToString()); break;
					}
					w.WriteEndArray();
				}
				w.WriteEndObject();
			}
			File.WriteAllBytes(path, stream.ToArray());
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferences owner;
			private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			private bool clear;

			public Editor(SharedPreferences owner) => this.owner = owner;

			private ISharedPreferencesEditor Put(string key, object value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Clear()
			{
				clear = true;
				return this;
			}

			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			public bool Commit()
			{
				lock (owner.values)
				{
					if (clear) owner.values.Clear();
					foreach (var kv in changes)
					{
						if (kv.Value == null) owner.values.Remove(kv.Key);
						else owner.values[kv.Key] = kv.Value;
					}
					owner.Save();
				}
				// Success is reported once Save returns; a failed write throws out of this stub
				// instead of returning false as Android's Commit does.
				return true;
			}

			/// <summary>
			/// The file is written synchronously before this returns, unlike Android, where Apply
			/// updates memory at once and writes to disk in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}
}
