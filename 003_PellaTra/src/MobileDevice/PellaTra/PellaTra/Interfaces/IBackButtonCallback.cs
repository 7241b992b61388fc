/*
 * Back-press contract whose two methods return bool; the long press also gets a first-fragment
 * flag.
 */
namespace PellaTra.Interfaces
{
    public interface IBackButtonCallback
    {
        bool OnShortBackPress();
        bool OnLongBackPress(bool IsFirstFragment);
    }
}
