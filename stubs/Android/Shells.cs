// Stand-in for the core Android / AndroidX base types (Mono.Android, AndroidX): the class hierarchy the other
// stand-in files build on. Members live in the partial declarations of each namespace's own files.
namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object { }
	public partial class ContextWrapper : Context { }
	public partial class Intent : Java.Lang.Object { }
	public partial class IntentFilter : Java.Lang.Object { }
}

namespace Android.OS
{
	public sealed partial class Bundle : Java.Lang.Object { }
}

namespace Android.App
{
	public partial class Application : Android.Content.ContextWrapper { }
	public partial class Activity : Android.Views.ContextThemeWrapper { }
	public sealed partial class PendingIntent : Java.Lang.Object { }
}

namespace Android.Views
{
	public partial class View : Java.Lang.Object { }
	public abstract partial class ViewGroup : View { }
}

namespace AndroidX.Fragment.App
{
	public partial class Fragment : Java.Lang.Object { }
	public partial class FragmentActivity : Android.App.Activity { }
}
