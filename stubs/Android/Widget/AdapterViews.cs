// Stand-in for the Android.Widget adapter views (Mono.Android): lists, expandable lists, spinners and auto-complete fields
// that ask their adapter for item views and raise the item events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal abstract IAdapter RawAdapter { get; }
		public int Count => RawAdapter?.Count ?? 0;
		/// <summary>
		/// With no adapter this stub returns the position itself, whereas Android returns the
		/// invalid row id (long.MinValue).
		/// </summary>
		public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? position;
		/// <summary>
		/// This stub never scrolls, so this is always 0; Android gives the first row on screen.
		/// </summary>
		public int FirstVisiblePosition => 0;
		public int SelectedItemPosition { get; protected set; } = InvalidPosition;
		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null;
		public virtual void SetSelection(int position) => SelectedItemPosition = position;

		public virtual bool PerformItemClick(View view, int position, long id)
		{
			var handler = ItemClick;
			handler?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
			return handler != null;
		}

		public virtual bool PerformItemLongClick(View view, int position, long id)
		{
			var handler = ItemLongClick;
			if (handler != null)
			{
				var args = new ItemLongClickEventArgs(true, this, view, position, id);
				handler(this, args);
				if (args.Handled) return true;
			}
			return ShowContextMenuFor(this, new AdapterContextMenuInfo(view, position, id));
		}

		protected void RaiseItemSelected(int position)
		{
			if (position >= 0 && position < Count) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, RawAdapter.GetItemId(position)));
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			public AdapterContextMenuInfo(View targetView, int position, long id)
			{
				TargetView = targetView;
				Position = position;
				Id = id;
			}

			public View TargetView { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		private IListAdapter adapter;
		private DataSetObserver observer;

		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal override IAdapter RawAdapter => adapter;
		public Android.Graphics.Color CacheColorHint { get; set; }

		public virtual IListAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null && observer != null) adapter.UnregisterDataSetObserver(observer);
				adapter = value;
				if (adapter != null) adapter.RegisterDataSetObserver(observer ??= new ActionObserver(Refresh));
				Refresh();
			}
		}

		// Asks the adapter for every item's view and keeps them as this list's children.
		internal virtual void Refresh()
		{
			RemoveAllViews();
			if (adapter == null) return;
			// Every row is built at once with no convertView, and a null view becomes a blank
			// View; Android's ListView builds only the rows on screen and recycles them.
			for (var i = 0; i < adapter.Count; i++) AddView(adapter.GetView(i, null, this) ?? new View(Context));
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// The style arguments are ignored in this stub.
		/// </summary>
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class ExpandableListView : ListView
	{
		private IExpandableListAdapter expandable;
		private DataSetObserver observer;
		private readonly HashSet<int> expanded = new HashSet<int>();
		private readonly List<long> packed = new List<long>();

		public ExpandableListView(Context context) : base(context) { }
		public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ExpandableListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ExpandableListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ExpandableListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<ChildClickEventArgs> ChildClick;

		public const long PackedPositionValueNull = 0xffffffffL;
		public static long GetPackedPositionForGroup(int groupPosition) => ((long)groupPosition & 0x7fffffff) << 32;
		public static long GetPackedPositionForChild(int groupPosition, int childPosition) => long.MinValue | (((long)groupPosition & 0x7fffffff) << 32) | ((long)childPosition & 0xffffffff);
		public static int GetPackedPositionGroup(long packedPosition) => packedPosition == PackedPositionValueNull ? -1 : (int)((packedPosition & 0x7fffffff00000000L) >> 32);
		public static int GetPackedPositionChild(long packedPosition) => packedPosition == PackedPositionValueNull || packedPosition >= 0 ? -1 : (int)(packedPosition & 0xffffffff);

		public IExpandableListAdapter ExpandableListAdapter => expandable;
		/// <summary>
		/// With no raw adapter, the inherited SelectedItem and GetItemIdAtPosition see an empty
		/// list, so SelectedItem stays null and ids equal positions; on Android both go through the
		/// flattened adapter.
		/// </summary>
		internal override IAdapter RawAdapter => null;
		private Connector connector;

		// As on Android, Adapter is the connector that flattens groups and children; notifying it redraws the rows.
		public override IListAdapter Adapter => expandable == null ? null : connector ??= new Connector(this);

		private sealed class Connector : BaseAdapter
		{
			private readonly ExpandableListView list;
			internal Connector(ExpandableListView list) => this.list = list;
			public override int Count => list.packed.Count;
			public override long GetItemId(int position) => position;
			public override View GetView(int position, View convertView, ViewGroup parent) => list.GetChildAt(position);
			public override void NotifyDataSetChanged() => list.Refresh();
			public override Java.Lang.Object GetItem(int position)
			{
				var p = list.GetExpandableListPosition(position);
				return p < 0 ? list.expandable.GetChild(GetPackedPositionGroup(p), GetPackedPositionChild(p)) : list.expandable.GetGroup(GetPackedPositionGroup(p));
			}
		}
		public new int Count => packed.Count;

		public void SetAdapter(IExpandableListAdapter adapter)
		{
			if (expandable != null && observer != null) expandable.UnregisterDataSetObserver(observer);
			expandable = adapter;
			expanded.Clear();
			if (adapter != null) adapter.RegisterDataSetObserver(observer ??= new ActionObserver(Refresh));
			Refresh();
		}

		// Flat positions of the visible rows: each group, then its children when expanded.
		internal override void Refresh()
		{
			RemoveAllViews();
			packed.Clear();
			if (expandable == null) return;
			for (var g = 0; g < expandable.GroupCount; g++)
			{
				var isExpanded = expanded.Contains(g);
				packed.Add(GetPackedPositionForGroup(g));
				AddView(expandable.GetGroupView(g, isExpanded, null, this) ?? new View(Context));
				if (!isExpanded) continue;
				var n = expandable.GetChildrenCount(g);
				for (var c = 0; c < n; c++)
				{
					packed.Add(GetPackedPositionForChild(g, c));
					AddView(expandable.GetChildView(g, c, c == n - 1, null, this) ?? new View(Context));
				}
			}
		}

		/// <summary>
		/// Only the expanded group numbers are saved, in a plain Bundle and without the base view's
		/// state; Android saves a SavedState that carries both.
		/// </summary>
		public override Android.OS.IParcelable OnSaveInstanceState()
		{
			var state = new Android.OS.Bundle();
			state.PutRaw("expanded", expanded.ToArray());
			return state;
		}

		public override void OnRestoreInstanceState(Android.OS.IParcelable state)
		{
			if (!(state is Android.OS.Bundle b) || b.GetRaw("expanded") is not int[] groups) return;
			expanded.Clear();
			expanded.UnionWith(groups.Where(g => expandable != null && g < expandable.GroupCount));
			Refresh();
		}

		public long GetExpandableListPosition(int flatListPosition) => flatListPosition >= 0 && flatListPosition < packed.Count ? packed[flatListPosition] : PackedPositionValueNull;
		public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);

		/// <summary>
		/// animate is ignored, and no expand listener is called as it is on Android.
		/// </summary>
		public bool ExpandGroup(int groupPosition, bool animate)
		{
			if (expandable == null || groupPosition < 0 || groupPosition >= expandable.GroupCount || !expanded.Add(groupPosition)) return false;
			Refresh();
			return true;
		}

		public bool CollapseGroup(int groupPosition)
		{
			if (!expanded.Remove(groupPosition)) return false;
			Refresh();
			return true;
		}

		public void SetSelectedGroup(int groupPosition) => SelectedItemPosition = packed.IndexOf(GetPackedPositionForGroup(groupPosition));

		// A tap on a row: a group toggles, a child raises ChildClick.
		public override bool PerformItemClick(View view, int position, long id)
		{
			// Android first offers a group tap to a group-click listener and toggles only if that
			// listener does not handle it; this stub toggles at once.
			var p = GetExpandableListPosition(position);
			var group = GetPackedPositionGroup(p);
			if (p == PackedPositionValueNull) return false;
			if (p >= 0)
			{
				if (IsGroupExpanded(group)) CollapseGroup(group);
				else ExpandGroup(group, false);
				return true;
			}
			var child = GetPackedPositionChild(p);
			var childHandler = ChildClick;
			// With no ChildClick handler this stub falls back to the plain ItemClick event;
			// Android returns false without raising it.
			if (childHandler == null) return base.PerformItemClick(view, position, id);
			var cargs = new ChildClickEventArgs(true, this, view, group, child, expandable.GetChildId(group, child));
			childHandler(this, cargs);
			return cargs.Handled;
		}

		public override bool PerformItemLongClick(View view, int position, long id)
		{
			// No ItemLongClick event is raised here and the press goes straight to the context
			// menu; Android's list first offers it to the item-long-click listener.
			var p = GetExpandableListPosition(position);
			var childId = p < 0 ? expandable.GetChildId(GetPackedPositionGroup(p), GetPackedPositionChild(p)) : expandable.GetGroupId(GetPackedPositionGroup(p));
			return ShowContextMenuFor(this, new ExpandableListContextMenuInfo(view, p, childId));
		}

		public class ExpandableListContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			public ExpandableListContextMenuInfo(View targetView, long packedPosition, long id)
			{
				TargetView = targetView;
				PackedPosition = packedPosition;
				Id = id;
			}

			public View TargetView { get; }
			public long PackedPosition { get; }
			public long Id { get; }
		}

		public class ChildClickEventArgs : EventArgs
		{
			public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
			{
				Handled = handled;
				Parent = parent;
				ClickedView = clickedView;
				GroupPosition = groupPosition;
				ChildPosition = childPosition;
				Id = id;
			}

			public bool Handled { get; set; }
			public ExpandableListView Parent { get; }
			public View ClickedView { get; }
			public int GroupPosition { get; }
			public int ChildPosition { get; }
			public long Id { get; }
		}

	}

	public abstract class AbsSpinner : AdapterView
	{
		private ISpinnerAdapter adapter;
		private DataSetObserver observer;

		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override IAdapter RawAdapter => adapter;

		public virtual ISpinnerAdapter Adapter
		{
			get => adapter;
			set
			{
				if (adapter != null && observer != null) adapter.UnregisterDataSetObserver(observer);
				adapter = value;
				if (adapter != null) adapter.RegisterDataSetObserver(observer ??= new ActionObserver(() => Select(Math.Min(Math.Max(SelectedItemPosition, 0), Count - 1), true)));
				SelectedItemPosition = InvalidPosition;
				Select(Count > 0 ? 0 : InvalidPosition, false);
			}
		}

		public override void SetSelection(int position) => Select(position, false);
		/// <summary>
		/// animate is ignored, as in the one-argument form.
		/// </summary>
		public void SetSelection(int position, bool animate) => Select(position, false);

		// The selected item's view is the one child; ItemSelected is raised on the main loop when the selection changes.
		private void Select(int position, bool refreshOnly)
		{
			if (position >= Count) position = Count - 1;
			var changed = position != SelectedItemPosition;
			SelectedItemPosition = position;
			RemoveAllViews();
			if (position >= 0) AddView(adapter.GetView(position, null, this));
			if (changed && !refreshOnly) Android.OS.Looper.MainLooper.Enqueue(() => RaiseItemSelected(SelectedItemPosition));
		}
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AutoCompleteTextView : EditText
	{
		private IListAdapter adapter;
		private bool completing;

		public AutoCompleteTextView(Context context) : base(context) { }
		public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
		public int DropDownWidth { get; set; }

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				(adapter as IFilterable)?.Filter.DoFilter(null);
			}
		}

		// The suggestions shown under the field for its current text.
		public IList<string> Suggestions => adapter == null || Text.Length == 0 ? new List<string>() : Enumerable.Range(0, adapter.Count).Select(i => adapter.GetItem(i)?.ToString()).ToList();

		/// <summary>
		/// Filtering runs on every text change, even at one character; Android waits until the text
		/// reaches the threshold, which is two characters by default.
		/// </summary>
		internal override void OnTextChanged(string before, string after)
		{
			if (!completing && adapter is IFilterable f) f.Filter.DoFilter(after);
		}

		// Picks suggestion N: the text becomes the item and ItemClick is raised with its position.
		public void PerformCompletion(int position)
		{
			completing = true;
			Text = adapter.GetItem(position)?.ToString();
			completing = false;
			// Parent is null here, whereas Android passes the drop-down list the item was picked
			// from.
			ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, this, position, adapter.GetItemId(position)));
		}
	}
}
