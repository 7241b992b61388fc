// Stand-in for Android.Media.RingtoneManager and ToneGenerator (Mono.Android): the stand-in phone makes no sound.
using System;

namespace Android.Media
{
	public class RingtoneManager : Java.Lang.Object
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
	}

	[Flags]
	public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

	public class ToneGenerator : Java.Lang.Object
	{
		public ToneGenerator(Stream streamType, int volume) { }

		public bool StartTone(Tone toneType) => true;

		public void Release() { }
	}

	public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

	public enum Tone { PropBeep = 24 }
}
