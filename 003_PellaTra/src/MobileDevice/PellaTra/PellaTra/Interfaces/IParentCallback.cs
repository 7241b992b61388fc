/*
 * Requests sent to a parent: sync by DataSyncFlags, cancel, toast by resource id or by text,
 * finish, show the options menu, and fetch an Android Location.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Widget;
using PellaTra.Tasks;

namespace PellaTra.Interfaces
{
    public interface IParentCallback
    {
        void RequestSync(DataSyncFlags DataSyncFlags);
        void RequestCancel();
        void RequestShowToast(int MessageId, ToastLength Length);
        void RequestShowToast(string Message, ToastLength Length);
        void RequestFinish();
        Android.Locations.Location RequestLocation();
        void RequestShowOptionsMenu();
    }
}
