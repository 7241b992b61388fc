// Stand-in for Android.App.Activity and Android.Content.Intent (Mono.Android): what the device inputs need from the core part.
namespace Android.App
{
	public partial class Activity
	{
		internal void PeriphNewIntent(Android.Content.Intent intent) => OnNewIntent(intent);
	}
}

namespace Android.Content
{
	public partial class Intent
	{
		public Intent PutExtra(string name, Android.OS.IParcelable[] value) => Put(name, value);
		public Android.OS.IParcelable[] GetParcelableArrayExtra(string name) => Get<Android.OS.IParcelable[]>(name, null);
	}
}
