// Stand-in for AndroidX.Fragment.App (Xamarin.AndroidX.Fragment): fragments, their manager and transactions, run through the real lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
	public partial class Fragment
	{
		internal FragmentManager Manager;
		internal FragmentManager ChildManager;
		internal int State;
		internal int ContainerId;
		internal string FragmentTag;
		internal bool FromLayout, ViewMade, Detached, MenuVisible = true;

		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

		public FragmentActivity Activity => Manager?.Host;
		public Context Context => Activity;
		public View View { get; private set; }
		public Bundle Arguments { get; set; }
		public int Id => ContainerId;
		public string Tag => FragmentTag;
		public bool IsAdded => Manager != null && !Detached;
		public bool IsVisible => IsAdded && View != null && View.Parent != null && View.Visibility == ViewStates.Visible;
		public bool UserVisibleHint { get; set; } = true;
		public bool HasOptionsMenu { get; private set; }
		public FragmentManager ChildFragmentManager => ChildManager ??= new FragmentManager(null, this);
		public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
		public LayoutInflater LayoutInflater => new LayoutInflater(Activity, ChildFragmentManager);

		/// <summary>
		/// This stub throws a plain Java.Lang.Exception, where AndroidX throws
		/// IllegalStateException with this message.
		/// </summary>
		public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.Exception("Fragment " + this + " not attached to an activity.");
		public string GetString(int resId) => Resources.GetString(resId);
		public string GetText(int resId) => Resources.GetText(resId);
		public void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
		public void SetMenuVisibility(bool menuVisible) => MenuVisible = menuVisible;
		public void RegisterForContextMenu(View view) => view.ContextMenuRegistered = true;

		public virtual void OnAttach(Context context) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual void OnPrepareOptionsMenu(IMenu menu) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		internal void SetView(View view) => View = view;
		public override string ToString() => GetType().Name + "{" + (FragmentTag ?? Android.Host.ResourceTable.EntryName(ContainerId) ?? "") + "}";
	}

	public partial class FragmentActivity
	{
		private FragmentManager fragments;

		public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this, null);
		public override LayoutInflater LayoutInflater => new LayoutInflater(this, SupportFragmentManager);

		internal override void AfterCreate() => SupportFragmentManager.Dispatch(FragmentManager.Created);
		internal override void AfterStart() => SupportFragmentManager.Dispatch(FragmentManager.Started);
		internal override void AfterResume() => SupportFragmentManager.Dispatch(FragmentManager.Resumed);
		internal override void BeforePause() => SupportFragmentManager.Dispatch(FragmentManager.Started);
		internal override void BeforeStop() => SupportFragmentManager.Dispatch(FragmentManager.ViewCreated);
		internal override void BeforeDestroy() => SupportFragmentManager.Dispatch(FragmentManager.Initializing);

		internal override bool DispatchCreateOptionsMenu(IMenu menu)
		{
			var show = OnCreateOptionsMenu(menu);
			foreach (var f in SupportFragmentManager.MenuFragments()) f.OnCreateOptionsMenu(menu, MenuInflater);
			return show;
		}

		internal override bool DispatchPrepareOptionsMenu(IMenu menu)
		{
			var show = OnPrepareOptionsMenu(menu);
			foreach (var f in SupportFragmentManager.MenuFragments()) f.OnPrepareOptionsMenu(menu);
			return show;
		}

		internal override bool DispatchOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item) || SupportFragmentManager.MenuFragments().Any(f => f.OnOptionsItemSelected(item));
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;
		private readonly FragmentActivity host;
		internal readonly Fragment ParentFragment;
		internal readonly List<Fragment> Active = new List<Fragment>();
		private int state;

		internal FragmentManager(FragmentActivity host, Fragment parent)
		{
			this.host = host;
			ParentFragment = parent;
		}

		internal FragmentActivity Host => host ?? ParentFragment?.Activity;
		private int HostState => ParentFragment == null ? state : Math.Min(state, ParentFragment.State);

		public IList<Fragment> Fragments => Active.Where(f => !f.Detached).ToList();
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
		public Fragment FindFragmentById(int id) => Active.LastOrDefault(f => f.Id == id && !f.Detached) ?? Active.LastOrDefault(f => f.Id == id);
		public Fragment FindFragmentByTag(string tag) => tag == null ? null : Active.LastOrDefault(f => f.Tag == tag);
		internal IEnumerable<Fragment> MenuFragments() => Fragments.Where(f => f.State >= Created && f.MenuVisible).SelectMany(f => (f.HasOptionsMenu ? new[] { f } : new Fragment[0]).Concat(f.ChildManager?.MenuFragments() ?? Enumerable.Empty<Fragment>())).ToList();

		internal void Dispatch(int newState)
		{
			state = newState;
			foreach (var f in Active.ToList()) MoveTo(f, Target(f));
		}

		private int Target(Fragment f) => f.Detached ? Math.Min(Created, HostState) : HostState;

		internal void Add(Fragment f, int containerId, string tag)
		{
			// Adding a fragment again to this same manager only re-attaches it here, where
			// AndroidX throws IllegalStateException for a fragment that is already added.
			if (f.Manager != null && f.Manager != this) throw new Java.Lang.Exception("Fragment already added: " + f);
			if (containerId != 0) f.ContainerId = containerId;
			if (tag != null) f.FragmentTag = tag;
			f.Manager = this;
			f.Detached = false;
			if (!Active.Contains(f)) Active.Add(f);
			MoveTo(f, Target(f));
		}

		internal void Remove(Fragment f)
		{
			MoveTo(f, Initializing);
			Active.Remove(f);
			f.Manager = null;
		}

		internal void Detach(Fragment f)
		{
			f.Detached = true;
			MoveTo(f, Target(f));
		}

		internal void Attach(Fragment f)
		{
			f.Detached = false;
			MoveTo(f, Target(f));
		}

		// Runs the fragment's lifecycle callbacks up or down to the target state; its child fragments follow.
		internal void MoveTo(Fragment f, int target)
		{
			while (f.State < target)
			{
				switch (f.State)
				{
					case Initializing:
						f.OnAttach(Host);
						// No saved state is kept, so OnCreate and the later callbacks always get
						// null, even where AndroidX would pass the restored Bundle.
						f.OnCreate(null);
						break;
					case Created:
						if (!f.ViewMade) MakeView(f, null, null);
						f.OnActivityCreated(null);
						break;
					case ViewCreated: f.OnStart(); break;
					case Started: f.OnResume(); break;
				}
				f.State++;
				f.ChildManager?.Dispatch(f.State);
			}
			while (f.State > target)
			{
				f.ChildManager?.Dispatch(f.State - 1);
				switch (f.State)
				{
					case Resumed: f.OnPause(); break;
					case Started: f.OnStop(); break;
					case ViewCreated:
						f.OnDestroyView();
						if (f.View?.Parent is ViewGroup parent) parent.RemoveView(f.View);
						f.SetView(null);
						f.ViewMade = false;
						break;
					case Created:
						f.OnDestroy();
						f.OnDetach();
						break;
				}
				f.State--;
			}
		}

		private void MakeView(Fragment f, ViewGroup container, LayoutInflater inflater)
		{
			container ??= f.ContainerId == 0 ? null : (ParentFragment == null ? Host.FindViewById(f.ContainerId) : ParentFragment.View?.FindViewById(f.ContainerId)) as ViewGroup;
			if (f.ContainerId != 0 && container == null && !f.FromLayout) throw new Java.Lang.Exception("No view found for id 0x" + f.ContainerId.ToString("x") + " (" + Android.Host.ResourceTable.EntryName(f.ContainerId) + ") for fragment " + f);
			var view = f.OnCreateView(inflater ?? f.LayoutInflater, container, null);
			f.SetView(view);
			f.ViewMade = true;
			if (view == null) return;
			if (container != null && !f.FromLayout) container.AddView(view);
			f.OnViewCreated(view, null);
		}

		// A <fragment android:name="..."/> element: the fragment is created, added and its view made now.
		internal View InflateFragment(string className, int id, string tag, ViewGroup parent, LayoutInflater inflater)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null) ?? throw new InflateException("Fragment class not found: " + className);
			var f = (Fragment)Activator.CreateInstance(type);
			f.FromLayout = true;
			f.ContainerId = id;
			f.FragmentTag = tag;
			f.Manager = this;
			Active.Add(f);
			MoveTo(f, Created);
			MakeView(f, parent, inflater);
			if (f.View == null) throw new InflateException("Fragment " + className + " did not create a view.");
			if (f.View.Id == View.NoId) f.View.Id = id;
			Android.OS.Looper.MainLooper.Enqueue(() => { if (f.Manager == this) MoveTo(f, Target(f)); });
			return f.View;
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		private readonly FragmentManager manager;
		private readonly List<Action> ops = new List<Action>();
		private bool committed;

		internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

		private FragmentTransaction Op(Action op)
		{
			ops.Add(op);
			return this;
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(() => manager.Add(fragment, containerViewId, tag));
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(() =>
		{
			foreach (var f in manager.Active.Where(f => f.ContainerId == containerViewId && f != fragment).ToList()) manager.Remove(f);
			manager.Add(fragment, containerViewId, tag);
		});
		public FragmentTransaction Remove(Fragment fragment) => Op(() => manager.Remove(fragment));
		public FragmentTransaction Detach(Fragment fragment) => Op(() => manager.Detach(fragment));
		public FragmentTransaction Attach(Fragment fragment) => Op(() => manager.Attach(fragment));

		public int Commit()
		{
			// This stub always returns 0, where AndroidX returns the back stack entry id, or -1
			// when the transaction was not added to the back stack.
			Android.OS.Looper.MainLooper.Enqueue(Run);
			return 0;
		}

		public int CommitAllowingStateLoss() => Commit();
		public void CommitNow() => Run();
		public void CommitNowAllowingStateLoss() => Run();

		private void Run()
		{
			// A second commit of the same transaction is ignored here, where AndroidX throws
			// IllegalStateException.
			if (committed) return;
			committed = true;
			foreach (var op in ops) op();
		}
	}
}
