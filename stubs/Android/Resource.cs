// Stand-in for the Android framework resource ids (Android.Resource, Android.Manifest in Mono.Android) that the app names.
namespace Android
{
	public class Resource
	{
		public class Color
		{
			public const int Transparent = 0x0106000d;
		}

		public class Drawable
		{
			public const int IcDialogInfo = 0x01080040;
			public const int IcMenuAdd = 0x01080041;
			public const int IcMenuAgenda = 0x01080042;
			public const int IcMenuCall = 0x01080043;
			public const int IcMenuCloseClearCancel = 0x01080044;
			public const int IcMenuDelete = 0x01080045;
			public const int IcMenuDirections = 0x01080046;
			public const int IcMenuEdit = 0x01080047;
			public const int IcMenuHelp = 0x01080048;
			public const int IcMenuInfoDetails = 0x01080049;
			public const int IcMenuManage = 0x0108004a;
			public const int IcMenuMyLocation = 0x0108004b;
			public const int IcMenuPreferences = 0x0108004c;
			public const int IcMenuRecentHistory = 0x0108004d;
			public const int IcMenuRefresh = 0x0108004e;
			public const int IcMenuRotate = 0x0108004f;
			public const int IcMenuSend = 0x01080050;
			public const int IcMenuWeek = 0x01080051;
			public const int IcMediaNext = 0x01080021;
			public const int IcMediaPrevious = 0x01080025;
		}

		public class Id
		{
			public const int Text1 = 0x01020014;
		}

		public class Layout
		{
			public const int SimpleDropDownItem1Line = 0x0109000a;
			public const int SimpleListItem1 = 0x01090003;
			public const int SimpleSpinnerDropDownItem = 0x01090009;
			public const int SimpleSpinnerItem = 0x01090008;
		}

		public class String
		{
			public const int Cancel = 0x01040000;
			public const int No = 0x01040009;
			public const int Ok = 0x0104000a;
			public const int Yes = 0x01040013;
		}

		public class Style
		{
			public const int ThemeLightNoTitleBar = 0x0103000d;
		}
	}

	public class Manifest
	{
		public class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Camera = "android.permission.CAMERA";
			public const string CallPhone = "android.permission.CALL_PHONE";
			public const string Internet = "android.permission.INTERNET";
			public const string Nfc = "android.permission.NFC";
			public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}
}
