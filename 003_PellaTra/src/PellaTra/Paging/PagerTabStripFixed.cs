/*
 * A PagerTabStrip whose touch handling stays off until PagingEnabled is set to true. Every
 * constructor starts it disabled.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace PellaTra.Paging
{
	public class PagerTabStripFixed : PagerTabStrip
	{
		public bool PagingEnabled { get; set; }

		public PagerTabStripFixed(Context context)
			: base(context)
		{
			PagingEnabled = false;
		}

		public PagerTabStripFixed(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			PagingEnabled = false;
		}

		public PagerTabStripFixed(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
			PagingEnabled = false;
		}

		public override bool OnTouchEvent(MotionEvent ev)
		{
			// The && short-circuits, so the base handler never runs while paging is disabled, and
			// returning false tells Android the touch was not consumed.
			return PagingEnabled && base.OnTouchEvent(ev);
		}
	}
}
