// Stand-in for Android.App.Activity / Application (Mono.Android): the screen lifecycle, its content view, menus, dialogs and results.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1,
		FirstUser = 1
	}

	public partial class Application
	{
		public static Context Context { get; internal set; }
		public virtual void OnCreate() { }
	}

	public partial class Activity
	{
		private LayoutInflater inflater;
		private Window window;
		private readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();
		internal readonly List<(int RequestCode, Result ResultCode, Intent Data)> PendingResults = new List<(int, Result, Intent)>();
		internal Activity ResultTo;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal LifeState State;
		internal Menu OptionsMenu;
		internal bool NoHistory;

		internal enum LifeState { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }

		public Intent Intent { get; set; }
		public Application Application => Device.App;
		public bool IsFinishing { get; internal set; }
		public View CurrentFocus { get; internal set; }
		public View ContentView { get; private set; }
		public Window Window => window ??= new Window(this);
		public IWindowManager WindowManager => Android.Views.WindowManager.Instance;
		public ComponentName ComponentName => new ComponentName(PackageName, GetType().FullName);
		public virtual LayoutInflater LayoutInflater => inflater ??= new LayoutInflater(this);
		public virtual MenuInflater MenuInflater => new MenuInflater(this);
		public override Context ApplicationContext => Device.App;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		protected virtual Dialog OnCreateDialog(int id) => null;
		protected virtual void OnPrepareDialog(int id, Dialog dialog) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected(IMenuItem item) => false;
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		/// <summary>
		/// Always reports the touch as handled and forwards it nowhere in this stub, unlike
		/// Android, which dispatches it to the window's views.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent ev) => true;

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back) return false;
			e.StartTracking();
			return true;
		}

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back || !e.IsTracking || e.IsCanceled) return false;
			OnBackPressed();
			return true;
		}

		public virtual bool OnKeyLongPress(Keycode keyCode, KeyEvent e) => false;

		public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));

		public virtual void SetContentView(View view)
		{
			ContentView = view;
			// Leaves the view without a parent in this stub, while Android places it in the
			// window's content frame, so its parent is that frame.
			view.Parent = null;
		}

		public View FindViewById(int id) => ContentView?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread) action();
			else Looper.MainLooper.Enqueue(action);
		}

		public virtual void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(this, intent, requestCode);
		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

		public void SetResult(Result resultCode) => SetResult(resultCode, null);
		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			Device.Finish(this);
		}

		/// <summary>
		/// Always returns true and records nothing in this stub, whereas Android applies the
		/// feature to the window and throws if content was already added.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		/// <summary>
		/// Empty here, so no transition animation is set, unlike Android.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }

		public void RegisterForContextMenu(View view) => view.ContextMenuRegistered = true;

		internal void ShowContextMenu(View target, IContextMenuContextMenuInfo info)
		{
			var menu = new Menu { Info = info };
			OnCreateContextMenu(menu, target, info);
			if (menu.Size() > 0) Device.ShowMenu(this, menu, true);
		}

		public virtual void OpenOptionsMenu()
		{
			var menu = new Menu();
			if (!DispatchCreateOptionsMenu(menu) || !DispatchPrepareOptionsMenu(menu) || !menu.HasVisibleItems) return;
			OptionsMenu = menu;
			Device.ShowMenu(this, menu, false);
		}


		internal virtual bool DispatchCreateOptionsMenu(IMenu menu) => OnCreateOptionsMenu(menu);
		internal virtual bool DispatchPrepareOptionsMenu(IMenu menu) => OnPrepareOptionsMenu(menu);
		internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
		internal bool DispatchContextItemSelected(IMenuItem item) => OnContextItemSelected(item);

		public void ShowDialog(int id)
		{
			if (!managedDialogs.TryGetValue(id, out var dialog))
			{
				dialog = OnCreateDialog(id);
				if (dialog == null) throw new ArgumentException("Activity#onCreateDialog did not create a dialog for id " + id);
				managedDialogs[id] = dialog;
			}
			OnPrepareDialog(id, dialog);
			dialog.Show();
		}

		public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode);

		internal void PerformCreate(Bundle state)
		{
			OnCreate(state);
			State = LifeState.Created;
			AfterCreate();
		}

		internal void PerformStart()
		{
			OnStart();
			State = LifeState.Started;
			AfterStart();
		}

		internal void PerformRestart() => OnRestart();
		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

		internal void PerformResume()
		{
			foreach (var r in PendingResults.ToList())
			{
				PendingResults.Remove(r);
				OnActivityResult(r.RequestCode, r.ResultCode, r.Data);
			}
			OnResume();
			State = LifeState.Resumed;
			AfterResume();
		}

		internal void PerformPause()
		{
			BeforePause();
			OnPause();
			State = LifeState.Paused;
		}

		internal void PerformStop()
		{
			BeforeStop();
			OnStop();
			State = LifeState.Stopped;
		}

		internal void PerformDestroy()
		{
			BeforeDestroy();
			foreach (var d in managedDialogs.Values.Where(d => d.IsShowing).ToList()) d.Dismiss();
			OnDestroy();
			State = LifeState.Destroyed;
		}

		internal virtual void AfterCreate() { }
		internal virtual void AfterStart() { }
		internal virtual void AfterResume() { }
		internal virtual void BeforePause() { }
		internal virtual void BeforeStop() { }
		internal virtual void BeforeDestroy() { }
	}

	/// <summary>
	/// Adds nothing to Activity in this stub, unlike Android's ListActivity, which hosts a ListView
	/// and list adapter.
	/// </summary>
	public class ListActivity : Activity
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
	}

	public class SearchableInfo : Java.Lang.Object
	{
	}

	public class SearchManager : Java.Lang.Object
	{
		/// <summary>
		/// Always returns a new empty SearchableInfo here, whereas Android returns null for a
		/// component with no searchable configuration.
		/// </summary>
		public SearchableInfo GetSearchableInfo(ComponentName componentName) => new SearchableInfo();
	}
}
