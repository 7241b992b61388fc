// Stand-in for Android.App.Activity (Mono.Android): what the device inputs need from the core part.
namespace Android.App
{
	public partial class Activity
	{
		internal void PeriphNewIntent(Android.Content.Intent intent) => OnNewIntent(intent);
	}
}
