using AndroidX.ViewPager.Widget;

namespace PellaTra.Interfaces
{
    public interface IPageIndicator : ViewPager.IOnPageChangeListener
    {
        // Signal that the dataset has changed
        void NotifyDataSetChanged();
        // Bind the indicator to the adapter
        void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener);
        // Bind the indicator to a viewpager
        void SetViewPager(ViewPager view);
        void SetViewPager(ViewPager view, int initialPosition);
        void SetCurrentItem(int item);
    }
}
