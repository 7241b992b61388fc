// Stand-in for Android.Content.Intent (Mono.Android): the parcelable-array extra an NFC intent carries, beside the core part's extras.
using Android.OS;

namespace Android.Content
{
	public partial class Intent
	{
		public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);
		public IParcelable[] GetParcelableArrayExtra(string name) => Get<IParcelable[]>(name, null);
	}
}
