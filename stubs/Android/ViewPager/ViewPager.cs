// Stand-in for AndroidX.ViewPager.Widget and the fragment pager adapters (Xamarin.AndroidX.ViewPager / Fragment):
// the pager instantiates the current page and its neighbours through the adapter and raises the page events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;
		private readonly List<DataSetObserver> observers = new List<DataSetObserver>();

		public abstract int Count { get; }
		/// <summary>
		/// Android declares this method abstract; this stub gives false, so no view ever matches
		/// unless an adapter overrides it.
		/// </summary>
		public virtual bool IsViewFromObject(View view, Java.Lang.Object @object) => false;
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((View)container, position);
		public virtual Java.Lang.Object InstantiateItem(View container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);
		public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
		public virtual void NotifyDataSetChanged() => observers.ToList().ForEach(o => o.OnChanged());
		public virtual void RegisterDataSetObserver(DataSetObserver observer) => observers.Add(observer);
		public virtual void UnregisterDataSetObserver(DataSetObserver observer) => observers.Remove(observer);
	}

	public class ViewPager : ViewGroup
	{
		public const int ScrollStateIdle = 0;
		public const int ScrollStateDragging = 1;
		public const int ScrollStateSettling = 2;

		private PagerAdapter adapter;
		private DataSetObserver observer;
		private int current, offscreen = 1;
		private bool populatePending;
		private readonly List<(int Position, Java.Lang.Object Object)> items = new List<(int, Java.Lang.Object)>();
		private readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();

		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public interface IOnPageChangeListener
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageScrollStateChanged(int state);
			void OnPageSelected(int position);
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;

		public PagerAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null)
				{
					adapter.UnregisterDataSetObserver(observer);
					adapter.StartUpdate(this);
					foreach (var item in items) adapter.DestroyItem(this, item.Position, item.Object);
					adapter.FinishUpdate(this);
					items.Clear();
				}
				adapter = value;
				current = 0;
				if (adapter == null) return;
				adapter.RegisterDataSetObserver(observer ??= new ActionObserver(DataSetChanged));
				Populate();
			}
		}

		public int CurrentItem
		{
			get => current;
			set => SetCurrentItem(value, true);
		}

		public int OffscreenPageLimit
		{
			get => offscreen;
			set
			{
				offscreen = Math.Max(1, value);
				Populate();
			}
		}

		// The view of the page on screen (the current item's), or null.
		public View CurrentPageView
		{
			get
			{
				var item = items.FirstOrDefault(i => i.Position == current);
				return item.Object == null ? null : Children.FirstOrDefault(v => adapter.IsViewFromObject(v, item.Object));
			}
		}

		public Java.Lang.Object GetPageObject(int position) => items.FirstOrDefault(i => i.Position == position).Object;

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);

		// A user's swipe to a page: goes through OnTouchEvent (a pager subclass may refuse it), then SetCurrentItem.
		public bool Swipe(int position)
		{
			if (!OnTouchEvent(new MotionEvent(MotionEventActions.Down, 0, 0))) return false;
			SetCurrentItem(position, true);
			return true;
		}

		public override bool OnTouchEvent(MotionEvent e) => true;
		public override bool OnInterceptTouchEvent(MotionEvent ev) => true;

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			// With no adapter or no pages, this stub still records the item, whereas Android's
			// pager ignores the call.
			if (adapter == null || adapter.Count == 0)
			{
				current = Math.Max(0, item);
				return;
			}
			item = Math.Max(0, Math.Min(item, adapter.Count - 1));
			if (item == current && items.Count > 0) return;
			current = item;
			// The change happens at once here: there is no dragging state and only one
			// OnPageScrolled with zero offset, where Android reports many scroll steps while it
			// animates.
			if (smoothScroll) listeners.ToList().ForEach(l => l.OnPageScrollStateChanged(ScrollStateSettling));
			Populate();
			listeners.ToList().ForEach(l => l.OnPageSelected(item));
			PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			listeners.ToList().ForEach(l => l.OnPageScrolled(item, 0, 0));
			if (smoothScroll) listeners.ToList().ForEach(l => l.OnPageScrollStateChanged(ScrollStateIdle));
		}

		private void DataSetChanged()
		{
			adapter.StartUpdate(this);
			foreach (var item in items.ToList())
			{
				// Android also moves the current item along when the current page gets a new
				// position; here current stays at its old index.
				var pos = adapter.GetItemPosition(item.Object);
				if (pos == PagerAdapter.PositionUnchanged) continue;
				items.Remove(item);
				if (pos == PagerAdapter.PositionNone) adapter.DestroyItem(this, item.Position, item.Object);
				else items.Add((pos, item.Object));
			}
			adapter.FinishUpdate(this);
			Populate();
		}

		// Keeps the current page and OffscreenPageLimit pages on each side instantiated.
		// Like the real pager, nothing is populated before the view is attached to its window (the activity's first resume).
		private void Populate()
		{
			if (adapter == null) return;
			if (Context is Android.App.Activity a && a.State < Android.App.Activity.LifeState.Resumed)
			{
				if (!populatePending) new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => { populatePending = false; if (a.State != Android.App.Activity.LifeState.Destroyed) Populate(); });
				populatePending = true;
				return;
			}
			var count = adapter.Count;
			current = Math.Max(0, Math.Min(current, count - 1));
			adapter.StartUpdate(this);
			var from = Math.Max(0, current - offscreen);
			var to = Math.Min(count - 1, current + offscreen);
			foreach (var item in items.Where(i => i.Position < from || i.Position > to).ToList())
			{
				items.Remove(item);
				adapter.DestroyItem(this, item.Position, item.Object);
			}
			for (var p = from; p <= to; p++)
			{
				if (items.All(i => i.Position != p)) items.Add((p, adapter.InstantiateItem(this, p)));
			}
			items.Sort((a, b) => a.Position.CompareTo(b.Position));
			if (count > 0) adapter.SetPrimaryItem(this, current, GetPageObject(current));
			adapter.FinishUpdate(this);
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) => Position = position;
			public int Position { get; }
		}
	}

	public class PagerTitleStrip : ViewGroup
	{
		public PagerTitleStrip(Context context) : base(context) { }
		public PagerTitleStrip(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected PagerTitleStrip(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		private ViewPager Pager => Parent as ViewPager;

		// The page titles the strip shows (GetPageTitle of every page) and the selected one.
		public IReadOnlyList<string> Titles => Pager?.Adapter == null ? new string[0] : Enumerable.Range(0, Pager.Adapter.Count).Select(i => Pager.Adapter.GetPageTitle(i)).ToList();
		public int SelectedIndex => Pager?.CurrentItem ?? -1;

		// A tap on a tab: goes through OnTouchEvent (a strip subclass may refuse it), then the pager's SetCurrentItem.
		public bool SelectTab(int position)
		{
			if (Pager == null || !OnTouchEvent(new MotionEvent(MotionEventActions.Down, 0, 0))) return false;
			Pager.SetCurrentItem(position, true);
			return true;
		}

		public override bool OnTouchEvent(MotionEvent e) => true;
	}

	public class PagerTabStrip : PagerTitleStrip
	{
		public PagerTabStrip(Context context) : base(context) { }
		public PagerTabStrip(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected PagerTabStrip(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}

namespace AndroidX.Fragment.App
{
	using AndroidX.ViewPager.Widget;

	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		public const int BehaviorSetUserVisibleHint = 0;
		public const int BehaviorResumeOnlyCurrentFragment = 1;
		private readonly FragmentManager manager;
		private FragmentTransaction transaction;
		private Fragment primary;

		protected FragmentPagerAdapter(FragmentManager fm) : this(fm, BehaviorSetUserVisibleHint) { }
		/// <summary>
		/// The behavior argument is ignored, so visibility hints are always set, whereas Android
		/// with BehaviorResumeOnlyCurrentFragment caps the other fragments' lifecycle instead.
		/// </summary>
		protected FragmentPagerAdapter(FragmentManager fm, int behavior) => manager = fm;

		public abstract Fragment GetItem(int position);
		public virtual long GetItemId(int position) => position;

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			transaction ??= manager.BeginTransaction();
			var name = "android:switcher:" + container.Id + ":" + GetItemId(position);
			var fragment = manager.FindFragmentByTag(name);
			if (fragment != null) transaction.Attach(fragment);
			else
			{
				fragment = GetItem(position);
				transaction.Add(container.Id, fragment, name);
			}
			if (fragment != primary)
			{
				fragment.SetMenuVisibility(false);
				fragment.UserVisibleHint = false;
			}
			return fragment;
		}

		public override void DestroyItem(View container, int position, Java.Lang.Object @object)
		{
			transaction ??= manager.BeginTransaction();
			transaction.Detach((Fragment)@object);
			if (@object == primary) primary = null;
		}

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var fragment = @object as Fragment;
			if (fragment == primary) return;
			if (primary != null)
			{
				primary.SetMenuVisibility(false);
				primary.UserVisibleHint = false;
			}
			if (fragment != null)
			{
				fragment.SetMenuVisibility(true);
				fragment.UserVisibleHint = true;
			}
			primary = fragment;
		}

		public override void FinishUpdate(ViewGroup container)
		{
			transaction?.CommitNowAllowingStateLoss();
			transaction = null;
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
	}

	public abstract class FragmentStatePagerAdapter : PagerAdapter
	{
		private readonly FragmentManager manager;
		private FragmentTransaction transaction;
		private readonly List<Fragment> fragments = new List<Fragment>();
		private Fragment primary;

		protected FragmentStatePagerAdapter(FragmentManager fm) => manager = fm;
		/// <summary>
		/// The behavior argument is ignored here as well.
		/// </summary>
		protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) => manager = fm;

		public abstract Fragment GetItem(int position);

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			if (position < fragments.Count && fragments[position] != null) return fragments[position];
			transaction ??= manager.BeginTransaction();
			var fragment = GetItem(position);
			while (fragments.Count <= position) fragments.Add(null);
			fragments[position] = fragment;
			fragment.SetMenuVisibility(false);
			fragment.UserVisibleHint = false;
			transaction.Add(container.Id, fragment);
			return fragment;
		}

		public override void DestroyItem(View container, int position, Java.Lang.Object @object)
		{
			transaction ??= manager.BeginTransaction();
			var i = fragments.IndexOf((Fragment)@object);
			if (i >= 0) fragments[i] = null;
			// Android saves the removed fragment's state and restores it when the page is
			// instantiated again; this stub keeps no saved state, so a recreated page starts
			// fresh.
			transaction.Remove((Fragment)@object);
			if (@object == primary) primary = null;
		}

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var fragment = @object as Fragment;
			if (fragment == primary) return;
			primary?.SetMenuVisibility(false);
			if (primary != null) primary.UserVisibleHint = false;
			fragment?.SetMenuVisibility(true);
			if (fragment != null) fragment.UserVisibleHint = true;
			primary = fragment;
		}

		public override void FinishUpdate(ViewGroup container)
		{
			transaction?.CommitNowAllowingStateLoss();
			transaction = null;
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
	}
}
