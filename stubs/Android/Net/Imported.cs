// Stand-in for Android.Net.Wifi and Android.Net.Http (Mono.Android): the app only imports these namespaces.
namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
	}
}

namespace Android.Net.Http
{
	public class SslCertificate : Java.Lang.Object
	{
	}
}
