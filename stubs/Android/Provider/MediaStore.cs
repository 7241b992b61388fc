// Stand-in for Android.Provider.MediaStore (Mono.Android): the gallery's content address.
namespace Android.Provider
{
	public sealed class MediaStore : Java.Lang.Object
	{
		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
			}
		}
	}
}
