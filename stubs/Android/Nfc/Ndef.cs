// Stand-in for Android.Nfc.Tech.Ndef (Mono.Android): reads and writes the NDEF message of a stand-in tag.
using System;

namespace Android.Nfc.Tech
{
	public sealed class Ndef : Java.Lang.Object
	{
		readonly Tag tag;

		Ndef(Tag tag)
		{
			this.tag = tag;
			CachedNdefMessage = tag.Message;
		}

		public static Ndef Get(Tag tag) => tag == null ? null : new Ndef(tag);

		public NdefMessage CachedNdefMessage { get; }
		public bool IsConnected { get; private set; }
		/// <summary>
		/// This is always true here, unlike Android, where it reflects the tag's write protection.
		/// </summary>
		public bool IsWritable => true;

		public NdefMessage NdefMessage => Connected().Message;

		public void Connect() => IsConnected = true;

		public void Close() => IsConnected = false;

		public void WriteNdefMessage(NdefMessage msg) => Connected().Message = msg;

		Tag Connected() => IsConnected ? tag : throw new InvalidOperationException("Call connect() first!");
	}
}
