// Stand-in for Android.Telephony.TelephonyManager (Mono.Android): a New Zealand phone whose IMEI is fixed by its data folder.
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		string imei;

		public string DeviceId => Imei;

		public string Imei { get => imei ??= MakeImei(Android.Host.Device.DataDir); set => imei = value; }

		public string Line1Number => "+6421" + Imei.Substring(8, 7);

		public string NetworkCountryIso => "nz";

		static string MakeImei(string dataDir)
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(System.IO.Path.GetFullPath(dataDir)));
			var digits = "35" + string.Concat(hash.Take(12).Select(b => (char)('0' + b % 10)));
			int sum = 0;
			for (int i = 0; i < 14; i++)
			{
				int d = (digits[i] - '0') * (i % 2 == 1 ? 2 : 1);
				sum += d > 9 ? d - 9 : d;
			}
			return digits + (10 - sum % 10) % 10;
		}
	}
}
