// Stand-in for Android.Graphics.Drawables.Drawable and BitmapDrawable (Mono.Android): an image an ImageView shows.
namespace Android.Graphics.Drawables
{
	/// <summary>
	/// Abstract on Android, instantiable here.
	/// </summary>
	public class Drawable : Java.Lang.Object
	{
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; }
	}
}
