// Stand-in for Android.Gms.Gcm (Google Play services GCM client): there is no push service here, so the registration id
// is made from the sender id and the phone (its data folder), the same each time the same phone asks for the same sender.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Gms.Gcm
{
	public class GoogleCloudMessaging : Java.Lang.Object
	{
		public static GoogleCloudMessaging GetInstance(Context context) => new GoogleCloudMessaging();

		public string Register(params string[] senderIds)
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(string.Join(",", senderIds) + "|" + System.IO.Path.GetFullPath(Android.Host.Device.DataDir)));
			return Convert.ToBase64String(hash).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}
}
