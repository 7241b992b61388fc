/*
 * A ViewPager whose swiping PagingEnabled can switch off. While it is false, both touch overrides
 * return false before the base pager sees the event, so the pager neither pages on a drag nor
 * takes touches from its children.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace PellaTra.Paging
{
    public class ViewPagerFixed : ViewPager
    {
        public bool PagingEnabled { get; set; } = true;

        public ViewPagerFixed(Context context) : base(context)
        {
        }

        public ViewPagerFixed(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return PagingEnabled && base.OnTouchEvent(e);
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            return PagingEnabled && base.OnInterceptTouchEvent(e);
        }
    }
}
