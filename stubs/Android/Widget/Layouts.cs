// Stand-in for the Android.Widget layouts (Mono.Android): linear, frame, relative, table, scroll, animator and search views.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			if (attrs is AttributeSet a && a["orientation"] == "vertical") Orientation = Orientation.Vertical;
		}
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;

			public float Weight { get; set; }
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context) : base(context) => Orientation = Orientation.Vertical;
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) => Orientation = Orientation.Vertical;
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context) { }
		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams() : base(MatchParent, WrapContent) { }
			public LayoutParams(int column) : this() => Column = column;

			public int Column { get; set; } = -1;
			public int Span { get; set; } = 1;
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	// Shows one child at a time; the others are GONE, as on Android.
	public class ViewAnimator : FrameLayout
	{
		private int displayed;

		public ViewAnimator(Context context) : base(context) { }
		public ViewAnimator(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int DisplayedChild
		{
			get => displayed;
			set
			{
				displayed = ChildCount == 0 ? 0 : value >= ChildCount ? 0 : value < 0 ? ChildCount - 1 : value;
				for (var i = 0; i < ChildCount; i++) GetChildAt(i).Visibility = i == displayed ? ViewStates.Visible : ViewStates.Gone;
			}
		}

		public void ShowNext() => DisplayedChild = displayed + 1;
		public void ShowPrevious() => DisplayedChild = displayed - 1;

		internal override void OnChildAdded(View child)
		{
			if (ChildCount > 1 && IndexOfChild(child) != displayed) child.Visibility = ViewStates.Gone;
		}
	}

	public class ViewFlipper : ViewAnimator
	{
		public ViewFlipper(Context context) : base(context) { }
		public ViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// IsFlipping is always false here, whereas Android's ViewFlipper reports true while
		/// startFlipping is cycling its children.
		/// </summary>
		public bool IsFlipping => false;
	}

	public class ViewSwitcher : ViewAnimator
	{
		public ViewSwitcher(Context context) : base(context) { }
		public ViewSwitcher(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class SearchView : LinearLayout
	{
		private IOnQueryTextListener queryListener;
		private IOnCloseListener closeListener;

		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		public interface IOnCloseListener
		{
			bool OnClose();
		}

		public string Query { get; private set; } = "";

		public void SetOnQueryTextListener(IOnQueryTextListener listener) => queryListener = listener;
		public void SetOnCloseListener(IOnCloseListener listener) => closeListener = listener;
		/// <summary>
		/// The searchable is ignored here; on Android it sets the view's query hint, voice search
		/// and suggestions.
		/// </summary>
		public void SetSearchableInfo(Android.App.SearchableInfo searchable) { }

		public void SetQuery(string query, bool submit)
		{
			Query = query ?? "";
			queryListener?.OnQueryTextChange(Query);
			if (submit) queryListener?.OnQueryTextSubmit(Query);
		}

		// The close (X) button: clears the query unless the listener handles it.
		public void Close()
		{
			if (closeListener?.OnClose() == true) return;
			SetQuery("", false);
		}
	}
}
