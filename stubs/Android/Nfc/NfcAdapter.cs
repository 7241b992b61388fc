// Stand-in for Android.Nfc (Mono.Android): NfcAdapter, Tag, NdefMessage, NdefRecord; tags are presented by the device console's `nfc TEXT`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
	public sealed class NfcAdapter : Java.Lang.Object
	{
		public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
		public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
		public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
		public const string ExtraTag = "android.nfc.extra.TAG";

		static readonly NfcAdapter Instance = new NfcAdapter();
		readonly HashSet<Activity> dispatching = new HashSet<Activity>();

		NfcAdapter() { }

		public static NfcAdapter GetDefaultAdapter(Context context) => Instance;

		/// <summary>
		/// This is always true, unlike Android, where the user can switch NFC off.
		/// </summary>
		public bool IsEnabled => true;

		/// <summary>
		/// The pending intent, filters and tech lists are ignored. This also works when the
		/// activity is not resumed, whereas Android throws IllegalStateException in that case.
		/// </summary>
		public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
		{
			lock (dispatching)
				dispatching.Add(activity);
		}

		public void DisableForegroundDispatch(Activity activity)
		{
			lock (dispatching)
				dispatching.Remove(activity);
		}

		// The console's `nfc TEXT`: the tag named TEXT (holding TEXT until something is written on it) is held to the phone.
		internal static bool Present(Activity current, string text)
		{
			lock (Instance.dispatching)
				if (current == null || !Instance.dispatching.Contains(current))
					return false;
			var tag = Tag.Named(text);
			var intent = new Intent(ActionTagDiscovered);
			intent.PutExtra(ExtraTag, tag);
			intent.PutExtra(ExtraNdefMessages, new IParcelable[] { tag.Message });
			new Handler(Looper.MainLooper).Post(() => Android.Host.Device.NewIntent(current, intent));
			return true;
		}
	}

	public sealed class Tag : Java.Lang.Object, IParcelable
	{
		static readonly Dictionary<string, Tag> Tags = new Dictionary<string, Tag>();
		readonly byte[] id;
		internal NdefMessage Message;

		Tag(string text)
		{
			id = SHA1.HashData(Encoding.UTF8.GetBytes(text)).Take(7).ToArray();
			Message = new NdefMessage(NdefRecord.CreateMime("text/plain", Encoding.UTF8.GetBytes(text)));
		}

		internal static Tag Named(string text)
		{
			lock (Tags)
				return Tags.TryGetValue(text, out var tag) ? tag : Tags[text] = new Tag(text);
		}

		public byte[] GetId() => (byte[])id.Clone();

		public string[] GetTechList() => new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" };
	}

	public sealed class NdefMessage : Java.Lang.Object, IParcelable
	{
		readonly NdefRecord[] records;

		public NdefMessage(NdefRecord record, params NdefRecord[] records) => this.records = new[] { record }.Concat(records).ToArray();

		public NdefMessage(NdefRecord[] records) => this.records = records.ToArray();

		public NdefRecord[] GetRecords() => records.ToArray();
	}

	public sealed class NdefRecord : Java.Lang.Object, IParcelable
	{
		public const short TnfWellKnown = 1;
		public const short TnfMimeMedia = 2;

		readonly byte[] type, id, payload;

		public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
		{
			Tnf = tnf;
			this.type = type ?? Array.Empty<byte>();
			this.id = id ?? Array.Empty<byte>();
			this.payload = payload ?? Array.Empty<byte>();
		}

		public short Tnf { get; }

		public static NdefRecord CreateMime(string mimeType, byte[] mimeData) => new NdefRecord(TnfMimeMedia, Encoding.ASCII.GetBytes(mimeType), null, mimeData);

		public static NdefRecord CreateTextRecord(string languageCode, string text)
		{
			var lang = Encoding.ASCII.GetBytes(languageCode ?? "en");
			return new NdefRecord(TnfWellKnown, new[] { (byte)'T' }, null, new[] { (byte)lang.Length }.Concat(lang).Concat(Encoding.UTF8.GetBytes(text)).ToArray());
		}

		public byte[] GetPayload() => (byte[])payload.Clone();

		public byte[] GetTypeInfo() => (byte[])type.Clone();
	}
}
