// Stand-in for Android.Preferences and AndroidX.Preference (Mono.Android, Xamarin.AndroidX.Preference): default shared
// preferences and a preference screen read from the app's xml resource, shown as check items a user can tick.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Widget;

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(Device.PackageName + "_preferences");
	}

	public class Preference : Java.Lang.Object
	{
		public string Key { get; set; }
		public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

		// Asks the listeners; true if the new value is to be kept.
		internal bool CallChange(Java.Lang.Object newValue)
		{
			var handler = PreferenceChange;
			if (handler == null) return true;
			var args = new PreferenceChangeEventArgs(true, this, newValue);
			handler(this, args);
			return args.Handled;
		}

		public class PreferenceChangeEventArgs : EventArgs
		{
			public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
			{
				Handled = handled;
				Preference = preference;
				NewValue = newValue;
			}

			public bool Handled { get; set; }
			public Preference Preference { get; }
			public Java.Lang.Object NewValue { get; }
		}
	}

	public class TwoStatePreference : Preference
	{
		public bool Checked
		{
			get => PreferenceManager.GetDefaultSharedPreferences(null).GetBoolean(Key, Default);
			set => PreferenceManager.GetDefaultSharedPreferences(null).Edit().PutBoolean(Key, value).Commit();
		}

		internal bool Default { get; set; }
	}

	public class CheckBoxPreference : TwoStatePreference
	{
	}

	public class PreferenceActivity : Android.App.ListActivity
	{
		private readonly List<Preference> preferences = new List<Preference>();
		private LinearLayout list;

		public void AddPreferencesFromResource(int preferencesResId)
		{
			if (list == null)
			{
				list = new LinearLayout(this) { Orientation = Orientation.Vertical };
				SetContentView(list);
			}
			Add(ResourceTable.File(preferencesResId).Root);
		}

		private void Add(XElement parent)
		{
			foreach (var e in parent.Elements())
			{
				string A(string name) => (string)e.Attribute(ResourceTable.AndroidNs + name);
				var title = ResourceTable.Text(A("title"));
				// A category becomes only a title text followed by its children here, and
				// FindPreference never returns it.
				if (e.Name.LocalName.EndsWith("PreferenceCategory"))
				{
					list.AddView(new TextView(this) { Text = title });
					Add(e);
					continue;
				}
				// Only check-box preferences are built here; other kinds in the xml, which Android
				// would inflate, are skipped, and FindPreference gives null for them.
				if (!e.Name.LocalName.EndsWith("CheckBoxPreference")) continue;
				var pref = new CheckBoxPreference { Key = A("key"), Default = A("defaultValue") == "true" };
				preferences.Add(pref);
				var box = new CheckBox(this) { Id = ResourceTable.DynamicId(pref.Key), Text = title, Checked = pref.Checked, Tag = pref.Key };
				box.CheckedChange += (s, args) =>
				{
					if (args.IsChecked == pref.Checked) return;
					if (pref.CallChange(args.IsChecked)) pref.Checked = args.IsChecked;
					else box.Checked = pref.Checked;
				};
				list.AddView(box);
			}
		}

		public Preference FindPreference(string key) => preferences.FirstOrDefault(p => p.Key == key);
	}
}

namespace AndroidX.Preference
{
	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context) => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
	}
}
