// Stand-in for Java.Util (Mono.Android): the app only imports this namespace.
namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
	}
}
