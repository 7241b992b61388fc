// Stand-in for the Android system itself: the host the device console and the tests drive the app through
// (activity stack, main thread queue, dialogs, menus, toasts, notifications, permissions, broadcasts, system services).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	public static partial class Device
	{
		public const string PackageName = "com.lantalor.dorvibex";
		private static readonly List<Activity> Stack = new List<Activity>();
		private static readonly List<Dialog> DialogStack = new List<Dialog>();
		private static readonly List<Notification> Posted = new List<Notification>();
		private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
		private static readonly List<Thread> Threads = new List<Thread>();
		private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();
		private static HashSet<string> granted = new HashSet<string>();
		private static Activity menuOwner;
		private static bool menuIsContext;
		private static int httpInFlight;
		private static bool httpWatched;

		public static string DataDir { get; private set; }
		public static Application App { get; private set; }
		public static Activity CurrentActivity => Stack.LastOrDefault();
		public static IReadOnlyList<Activity> Activities => Stack.ToList();
		public static IReadOnlyList<Dialog> Dialogs => DialogStack.ToList();
		public static List<string> Toasts { get; } = new List<string>();
		public static IReadOnlyList<Notification> Notifications
		{
			get { lock (Posted) return Posted.ToList(); }
		}
		public static List<string> OpenedUris { get; } = new List<string>();
		public static IMenu OpenMenu { get; private set; }
		public static Dictionary<string, Func<Java.Lang.Object>> SystemServices { get; } = new Dictionary<string, Func<Java.Lang.Object>>();

		// Creates the app's Application, calls OnCreate, starts the MainLauncher activity and pumps; the calling thread is the main thread.
		public static void Start(Assembly appAssembly, string dataDir)
		{
			Stack.Clear();
			DialogStack.Clear();
			Toasts.Clear();
			lock (Posted) Posted.Clear();
			OpenedUris.Clear();
			Receivers.Clear();
			Services.Clear();
			OpenMenu = null;
			DataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(DataDir);
			var permissionsFile = Path.Combine(DataDir, "permissions.txt");
			granted = File.Exists(permissionsFile) ? new HashSet<string>(File.ReadAllLines(permissionsFile)) : new HashSet<string>();
			Looper.MainLooper.Thread = Thread.CurrentThread;
			Looper.MainLooper.Clear();
			SharedPreferences.Reset();
			ResourceTable.Load(appAssembly);
			WatchHttp();
			var types = appAssembly.GetTypes();
			var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
				?? types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract) ?? typeof(Application);
			App = (Application)Activator.CreateInstance(appType, true);
			Application.Context = App;
			App.OnCreate();
			var main = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new InvalidOperationException("No activity has MainLauncher = true");
			StartActivity(App, new Intent(App, main).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask), -1);
			Pump();
		}

		internal static Java.IO.File Folder(string name)
		{
			var path = Path.Combine(DataDir ?? Path.GetTempPath(), name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		#region Main thread

		private static void CheckThread()
		{
			if (Looper.MainLooper.Thread != null && !Looper.MainLooper.IsCurrentThread) throw new InvalidOperationException("Pump / Wait must be called on the main thread (the one that called Device.Start).");
		}

		// Runs queued main-thread messages until none is due.
		public static void Pump()
		{
			CheckThread();
			Action next;
			while ((next = Looper.MainLooper.TakeDue()) != null) next();
		}

		// Pumps until the queue is empty and no background work runs (for ~200 ms); false on timeout.
		public static bool Wait(TimeSpan timeout)
		{
			var watch = Stopwatch.StartNew();
			long quietSince = -1;
			while (watch.Elapsed < timeout)
			{
				Pump();
				if (Busy()) quietSince = -1;
				else if (quietSince < 0) quietSince = watch.ElapsedMilliseconds;
				else if (watch.ElapsedMilliseconds - quietSince >= 200) return true;
				Thread.Sleep(10);
			}
			return false;
		}

		private static bool Busy()
		{
			if (Looper.MainLooper.HasWithin(1000) || Volatile.Read(ref httpInFlight) > 0 || ThreadPool.PendingWorkItemCount > 0) return true;
			lock (Threads)
			{
				Threads.RemoveAll(t => !t.IsAlive && (t.ThreadState & System.Threading.ThreadState.Unstarted) == 0);
				return Threads.Any(t => (t.ThreadState & (System.Threading.ThreadState.WaitSleepJoin | System.Threading.ThreadState.Stopped)) == 0);
			}
		}

		// A background thread whose work Wait waits for (AsyncTask threads register themselves).
		public static void Track(Thread thread)
		{
			lock (Threads) Threads.Add(thread);
		}

		private static void WatchHttp()
		{
			if (httpWatched) return;
			httpWatched = true;
			DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
		}

		private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
		{
			public void OnNext(DiagnosticListener listener)
			{
				if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
			}

			public void OnNext(KeyValuePair<string, object> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpInFlight);
			}

			public void OnCompleted() { }
			public void OnError(Exception error) { }
		}

		#endregion

		#region Activities

		internal static Activity ActivityOf(View view) => view.Context as Activity ?? CurrentActivity;

		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			if (intent.ComponentType == null)
			{
				// An intent with no component type starts nothing here. Its data URI, or else its
				// action, is only recorded, even when an activity of the app could handle it.
				// Android instead resolves implicit intents and throws ActivityNotFoundException
				// when none matches.
				lock (OpenedUris) OpenedUris.Add(intent.Data?.ToString() ?? intent.Action);
				return;
			}
			var caller = from as Activity;
			var copy = new Intent(intent);
			Looper.MainLooper.Enqueue(() => Launch(caller, copy, requestCode));
		}

		private static void Launch(Activity caller, Intent intent, int requestCode)
		{
			var type = intent.ComponentType;
			var attr = type.GetCustomAttribute<ActivityAttribute>();
			var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attr?.LaunchMode == LaunchMode.SingleTop;
			if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
			{
				foreach (var a in Stack.AsEnumerable().Reverse().ToList()) Destroy(a);
			}
			else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.LastOrDefault(a => a.GetType() == type) is Activity existing)
			{
				foreach (var a in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Destroy(a);
				if (singleTop)
				{
					NewIntent(existing, intent);
					return;
				}
				Destroy(existing);
			}
			var top = CurrentActivity;
			if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
			{
				NewIntent(top, intent);
				return;
			}
			var activity = (Activity)Activator.CreateInstance(type, true);
			activity.Intent = intent;
			activity.RequestCode = requestCode;
			activity.ResultTo = requestCode >= 0 ? caller : null;
			activity.NoHistory = intent.Flags.HasFlag(ActivityFlags.NoHistory);
			if (top?.State == Activity.LifeState.Resumed) top.PerformPause();
			Stack.Add(activity);
			activity.PerformCreate(null);
			if (activity.IsFinishing) return;
			activity.PerformStart();
			activity.PerformResume();
			if (top == null || !Stack.Contains(top)) return;
			top.PerformStop();
			if (top.NoHistory) top.Finish();
		}

		// Delivers an intent to a running activity (SingleTop, NFC foreground dispatch): OnPause, OnNewIntent, OnResume.
		public static void NewIntent(Activity activity, Intent intent)
		{
			var resumed = activity.State == Activity.LifeState.Resumed;
			if (resumed) activity.PerformPause();
			activity.PerformNewIntent(intent);
			if (activity == CurrentActivity) Resume(activity);
		}

		private static void Resume(Activity a)
		{
			if (a.State == Activity.LifeState.Stopped)
			{
				a.PerformRestart();
				a.PerformStart();
			}
			else if (a.State == Activity.LifeState.Created) a.PerformStart();
			if (a.State != Activity.LifeState.Resumed) a.PerformResume();
		}

		internal static void Finish(Activity activity) => Looper.MainLooper.Enqueue(() =>
		{
			if (!Stack.Contains(activity)) return;
			var wasTop = activity == CurrentActivity;
			if (activity.State == Activity.LifeState.Resumed) activity.PerformPause();
			Stack.Remove(activity);
			if (activity.ResultTo != null && activity.RequestCode >= 0 && Stack.Contains(activity.ResultTo))
			{
				activity.ResultTo.PendingResults.Add((activity.RequestCode, activity.ResultCode, activity.ResultData));
			}
			var next = CurrentActivity;
			if (wasTop && next != null && !next.IsFinishing) Resume(next);
			Destroy(activity);
		});

		private static void Destroy(Activity a)
		{
			Stack.Remove(a);
			a.IsFinishing = true;
			if (a.State == Activity.LifeState.Resumed) a.PerformPause();
			if (a.State == Activity.LifeState.Paused || a.State == Activity.LifeState.Started) a.PerformStop();
			if (a.State != Activity.LifeState.Destroyed) a.PerformDestroy();
			foreach (var d in DialogStack.Where(d => d.Context == a).ToList()) DialogStack.Remove(d);
			if (menuOwner == a) CloseMenu();
		}

		// The back key: closes the open menu or the top dialog, else goes to the current activity (OnKeyDown, OnKeyLongPress when long, OnKeyUp); then pumps.
		public static void Back(bool longPress = false)
		{
			CheckThread();
			if (OpenMenu != null) CloseMenu();
			else if (DialogStack.Count > 0) DialogStack.Last().OnBackPressed();
			else if (CurrentActivity is Activity a)
			{
				var down = new KeyEvent(KeyEventActions.Down, Keycode.Back);
				a.OnKeyDown(Keycode.Back, down);
				var canceled = false;
				if (longPress)
				{
					var repeat = new KeyEvent(KeyEventActions.Down, Keycode.Back) { RepeatCount = 1, IsLongPress = true, Down = down };
					a.OnKeyDown(Keycode.Back, repeat);
					canceled = down.IsTracking && a.OnKeyLongPress(Keycode.Back, repeat);
				}
				var up = new KeyEvent(KeyEventActions.Up, Keycode.Back) { IsCanceled = canceled };
				if (down.IsTracking) up.StartTracking();
				a.OnKeyUp(Keycode.Back, up);
			}
			Pump();
		}

		#endregion

		#region Dialogs, toasts, notifications, menus

		internal static void ShowDialog(Dialog dialog) => DialogStack.Add(dialog);
		internal static void RemoveDialog(Dialog dialog) => DialogStack.Remove(dialog);

		// Presses a button or list item of the top dialog by its text (case-insensitive), then pumps; false if none.
		public static bool ClickDialog(string buttonOrItemText)
		{
			CheckThread();
			var top = DialogStack.LastOrDefault();
			if (top == null || !top.Click(buttonOrItemText)) return false;
			Pump();
			return true;
		}

		// Sets the date and time of the open picker dialog(s) and confirms each (a date picker then a following time picker).
		public static bool AnswerPicker(DateTime value)
		{
			CheckThread();
			var answered = false;
			for (var i = 0; i < 2; i++)
			{
				switch (DialogStack.LastOrDefault())
				{
					case DatePickerDialog d:
						d.Date = value.Date;
						d.Click(d.Buttons[0]);
						break;
					case TimePickerDialog t:
						t.Time = value.TimeOfDay;
						t.Click(t.Buttons[0]);
						break;
					default:
						return answered;
				}
				answered = true;
				Pump();
			}
			return answered;
		}

		internal static void Notify(int id, Notification notification)
		{
			notification.Id = id;
			lock (Posted)
			{
				Posted.RemoveAll(n => n.Id == id);
				Posted.Add(notification);
			}
		}

		internal static void CancelNotification(int id)
		{
			lock (Posted) Posted.RemoveAll(n => n.Id == id);
		}

		internal static void ShowMenu(Activity owner, IMenu menu, bool isContext)
		{
			OpenMenu = menu;
			menuOwner = owner;
			menuIsContext = isContext;
		}

		internal static void CloseMenu()
		{
			OpenMenu = null;
			menuOwner = null;
		}

		// The menu key: the current activity's OpenOptionsMenu, then pumps.
		public static void OpenOptionsMenu()
		{
			CheckThread();
			CurrentActivity?.OpenOptionsMenu();
			Pump();
		}

		// Selects a visible, enabled item of the open menu (or of the current activity's options menu) by title or id name; then pumps.
		public static bool SelectMenuItem(string titleOrId)
		{
			CheckThread();
			if (OpenMenu == null) CurrentActivity?.OpenOptionsMenu();
			if (!(OpenMenu is Views.Menu menu)) return false;
			var item = menu.Match(titleOrId);
			if (item == null || !item.IsEnabled) return false;
			var owner = menuOwner;
			var context = menuIsContext;
			CloseMenu();
			if (context) owner.DispatchContextItemSelected(item);
			else owner.DispatchOptionsItemSelected(item);
			Pump();
			return true;
		}

		#endregion

		#region Resources, services, broadcasts, permissions

		public static string ResourceName(int id) => ResourceTable.Name(id);
		public static int ResourceId(string kind, string name) => ResourceTable.Id(kind, name);

		internal static Java.Lang.Object GetSystemService(string name)
		{
			lock (Services)
			{
				if (Services.TryGetValue(name, out var service)) return service;
				service = SystemServices.TryGetValue(name, out var make) ? make() : name switch
				{
					Context.NotificationService => new NotificationManager(),
					Context.ClipboardService => new ClipboardManager(),
					Context.InputMethodService => new Views.InputMethods.InputMethodManager(),
					Context.SearchService => new SearchManager(),
					_ => null
				};
				if (service != null) Services[name] = service;
				return service;
			}
		}

		internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (Receivers) Receivers.Add((receiver, filter));
			// This always returns null, unlike Android, which returns the first sticky broadcast
			// matching the filter.
			return null;
		}

		internal static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (Receivers)
			{
				if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0) throw new ArgumentException("Receiver not registered: " + receiver);
			}
		}

		// Delivered on the main thread to each receiver registered for the action.
		internal static void SendBroadcast(Intent intent)
		{
			var copy = new Intent(intent);
			Looper.MainLooper.Enqueue(() =>
			{
				List<BroadcastReceiver> targets;
				// Receivers are matched on the action alone, unlike Android, where an intent
				// filter also checks categories and data.
				lock (Receivers) targets = Receivers.Where(r => r.Filter.HasAction(copy.Action)).Select(r => r.Receiver).ToList();
				foreach (var r in targets) r.OnReceive(App, copy);
			});
		}

		internal static bool IsGranted(string permission) => granted.Contains(permission);

		// Shows the system permission dialog (Allow / Deny) for the permissions not yet granted; the answer goes to OnRequestPermissionsResult.
		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			var missing = permissions.Where(p => !granted.Contains(p)).ToArray();
			void Answer(bool allow)
			{
				if (allow)
				{
					foreach (var p in missing) granted.Add(p);
					File.WriteAllLines(Path.Combine(DataDir, "permissions.txt"), granted.OrderBy(p => p));
				}
				activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
			}
			if (missing.Length == 0) Looper.MainLooper.Enqueue(() => Answer(true));
			else Looper.MainLooper.Enqueue(() => new PermissionDialog(activity, missing, Answer).Show());
		}

		private sealed class PermissionDialog : Dialog
		{
			private readonly Action<bool> answer;

			public PermissionDialog(Context context, string[] permissions, Action<bool> answer) : base(context)
			{
				this.answer = answer;
				Title = "Allow PellaTra to use " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?";
				SetCancelable(false);
			}

			public override IReadOnlyList<string> Choices => new[] { "Allow", "Deny" };

			public override bool Click(string text)
			{
				var allow = string.Equals(text, "Allow", StringComparison.OrdinalIgnoreCase);
				if (!allow && !string.Equals(text, "Deny", StringComparison.OrdinalIgnoreCase)) return false;
				Dismiss();
				answer(allow);
				return true;
			}
		}

		#endregion

		#region Walking the screen

		// The children a user sees: a pager's strips and current page only, other groups' visible children.
		public static IEnumerable<View> VisibleChildren(ViewGroup group)
		{
			if (group is AndroidX.ViewPager.Widget.ViewPager pager)
			{
				return pager.Children.Where(c => c is AndroidX.ViewPager.Widget.PagerTitleStrip).Concat(new[] { pager.CurrentPageView }.Where(v => v != null && v.Visibility == ViewStates.Visible)).ToList();
			}
			return group.Children.Where(c => c.Visibility == ViewStates.Visible).ToList();
		}

		// Each item's view of a list (its children) or a spinner (the adapter's drop-down views).
		public static IReadOnlyList<View> ItemViews(AdapterView view)
		{
			if (view is AbsSpinner spinner)
			{
				return spinner.Adapter == null ? new View[0] : Enumerable.Range(0, spinner.Adapter.Count).Select(i => spinner.Adapter.GetDropDownView(i, null, spinner)).ToList();
			}
			return view.Children.ToList();
		}

		#endregion
	}
}
