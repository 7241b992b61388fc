// Stand-in for Xamarin.Essentials: the app only imports this namespace.
namespace Xamarin.Essentials
{
	public static class MainThread
	{
	}
}
