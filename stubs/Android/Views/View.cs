// Stand-in for Android.Views.View / ViewGroup (Mono.Android): a view tree that keeps its state and raises its events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		Top = 48
	}

	public interface IViewParent
	{
	}

	public partial class View
	{
		public const int NoId = -1;

		private ViewStates visibility;
		private bool enabled = true;

		public View(Context context) => Context = context;
		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
		{
			Context = context;
			if (!(attrs is AttributeSet a)) return;
			if (a["id"] is string id) Id = Host.ResourceTable.ReferenceId(id);
			if (a["visibility"] is string v) visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if (a["enabled"] is string en) enabled = en != "false";
			if (a["tag"] is string tag) Tag = Host.ResourceTable.Text(tag);
		}
		protected View(IntPtr javaReference, JniHandleOwnership transfer) { }

		public Context Context { get; private set; }
		public virtual int Id { get; set; } = NoId;
		public Java.Lang.Object Tag { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Android.Content.Res.Resources Resources => Context.Resources;
		public bool Selected { get; set; }
		/// <summary>
		/// Always 0 here; Android reports the laid-out width.
		/// </summary>
		public int Width => 0;
		/// <summary>
		/// Always null here; Android gives the window's token once the view is attached to a
		/// window.
		/// </summary>
		public Android.OS.IBinder WindowToken => null;
		internal bool ContextMenuRegistered { get; set; }

		public virtual ViewStates Visibility
		{
			get => visibility;
			set => visibility = value;
		}

		public virtual bool Enabled
		{
			get => enabled;
			set => enabled = value;
		}

		/// <summary>
		/// A visible view with no parent counts as shown here, while Android's isShown is false for
		/// a view not attached to a window.
		/// </summary>
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent is View p && p.IsShown);

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public virtual bool PerformClick()
		{
			OnClicked();
			var handler = Click;
			handler?.Invoke(this, EventArgs.Empty);
			return handler != null;
		}

		internal virtual void OnClicked() { }

		public virtual bool PerformLongClick()
		{
			var handler = LongClick;
			if (handler != null)
			{
				var args = new LongClickEventArgs(true);
				handler(this, args);
				if (args.Handled) return true;
			}
			return ShowContextMenu();
		}

		private bool ShowContextMenu() => ShowContextMenuFor(this, null);

		internal bool ShowContextMenuFor(View target, IContextMenuContextMenuInfo info)
		{
			if (!target.ContextMenuRegistered) return false;
			Host.Device.ActivityOf(this)?.ShowContextMenu(target, info);
			return true;
		}

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

		public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

		/// <summary>
		/// Focus is taken here without Android's checks that the view is focusable and visible; it
		/// fails only when no activity is found for the view.
		/// </summary>
		public bool RequestFocus()
		{
			var activity = Host.Device.ActivityOf(this);
			if (activity == null) return false;
			var old = activity.CurrentFocus;
			activity.CurrentFocus = this;
			if (old != this)
			{
				old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
				FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			}
			return true;
		}

		public void ClearFocus()
		{
			var activity = Host.Device.ActivityOf(this);
			if (activity?.CurrentFocus != this) return;
			activity.CurrentFocus = null;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		/// <summary>
		/// Always false here; Android's default returns true for clickable views and performs their
		/// click on release.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		/// <summary>
		/// Leaves the rectangle unfilled and only answers whether the view is shown; Android fills
		/// in the visible bounds.
		/// </summary>
		public bool GetGlobalVisibleRect(Android.Graphics.Rect r) => IsShown;
		/// <summary>
		/// These setters do nothing here, so background, padding and minimum sizes keep no value,
		/// unlike Android's View.
		/// </summary>
		public void SetBackgroundColor(Android.Graphics.Color color) { }
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetMinimumWidth(int minWidth) { }
		public void SetMinimumHeight(int minHeight) { }
		public void SetBackgroundResource(int resid) { }

		public virtual Android.OS.IParcelable OnSaveInstanceState() => null;
		public virtual void OnRestoreInstanceState(Android.OS.IParcelable state) { }
		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() => OnFinishInflate();

		public override string ToString() => GetType().Name + (Id != NoId ? "#" + (Host.ResourceTable.EntryName(Id) ?? Id.ToString()) : "");

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) => Handled = handled;
			public bool Handled { get; set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
			public bool HasFocus { get; }
		}

	}

	public abstract partial class ViewGroup : IViewParent
	{
		private readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
		internal int IndexOfChild(View child) => children.IndexOf(child);
		internal IReadOnlyList<View> Children => children;

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		public virtual void AddView(View child) => AddView(child, -1, child.LayoutParameters);
		public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
		public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (@params != null) child.LayoutParameters = @params;
			child.Parent = this;
			children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
			OnChildAdded(child);
		}

		internal virtual void OnChildAdded(View child) { }

		public virtual void RemoveView(View view)
		{
			if (children.Remove(view)) view.Parent = null;
		}

		public virtual void RemoveAllViews()
		{
			foreach (var c in children) c.Parent = null;
			children.Clear();
		}

		internal override View FindViewTraversal(int id)
		{
			if (Id == id) return this;
			foreach (var c in children.ToList())
			{
				var v = c.FindViewTraversal(id);
				if (v != null) return v;
			}
			return null;
		}

		internal override View Find(Func<View, bool> match)
		{
			if (match(this)) return this;
			foreach (var c in children.ToList())
			{
				var v = c.Find(match);
				if (v != null) return v;
			}
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int FillParent = -1;
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}


			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
