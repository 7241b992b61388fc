// Stand-in for Android.Content.Intent / IntentFilter / ActivityFlags (Mono.Android): explicit or action intents with extras.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		MultipleTask = 0x08000000,
		ClearTop = 0x04000000,
		ForwardResult = 0x02000000,
		ExcludeFromRecents = 0x00800000,
		BroughtToFront = 0x00400000,
		ReorderToFront = 0x00020000,
		NoAnimation = 0x00010000,
		ClearTask = 0x00008000
	}

	public partial class Intent : IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionPick = "android.intent.action.PICK";

		private Bundle extras;

		public Intent() { }
		public Intent(string action) => Action = action;
		public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;
		public Intent(Context packageContext, Type type) => ComponentType = type;
		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Flags = other.Flags;
			ComponentType = other.ComponentType;
			if (other.extras != null) extras = new Bundle(other.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public Type ComponentType { get; set; }
		public Bundle Extras => extras == null ? null : new Bundle(extras);

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

		private Intent Put(string name, object value)
		{
			(extras ??= new Bundle()).PutRaw(name, value);
			return this;
		}

		private T Get<T>(string name, T defaultValue) => extras?.GetRaw(name) is T t ? t : defaultValue;

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, double value) => Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);
		public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

		/// <summary>
		/// Any stored extra gives its ToString() here, whereas Android returns null when the stored
		/// value is not a String.
		/// </summary>
		public string GetStringExtra(string name) => extras?.GetRaw(name)?.ToString();
		public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
		/// <summary>
		/// An int extra is widened to long here, whereas Android's getLongExtra returns the default
		/// for an int extra.
		/// </summary>
		public long GetLongExtra(string name, long defaultValue) => extras?.GetRaw(name) is int i ? i : Get(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => Get(name, defaultValue);
		public Java.Lang.Object GetParcelableExtra(string name) => Get<Java.Lang.Object>(name, null);
	}

	public partial class IntentFilter
	{
		public IntentFilter() { }
		public IntentFilter(string action) => AddAction(action);

		public List<string> Actions { get; } = new List<string>();
		/// <summary>
		/// Duplicates are added here, whereas Android's addAction skips an action that is already
		/// present.
		/// </summary>
		public void AddAction(string action) => Actions.Add(action);
		public bool HasAction(string action) => Actions.Contains(action);
	}
}
