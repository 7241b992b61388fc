/*
 * Declares two parameterless methods for locking and unlocking a view pager.
 */
namespace PellaTra.Interfaces
{
    public interface IViewPagerFixedLocker
    {
        void SetViewPagerLocked();
        void SetViewPagerUnlocked();
    }
}
