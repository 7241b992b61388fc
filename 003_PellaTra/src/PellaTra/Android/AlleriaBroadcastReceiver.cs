/*
 * Passes each broadcast it receives to the handlers attached to its Receive event, and does
 * nothing when no handler is attached.
 */
using Android.App;
using Android.Content;

namespace PellaTra
{
    #region AlleriaBroadcastReceiver (subclass)

    [BroadcastReceiver(Name = "Pellerix.Dorvibex.AlleriaBroadcastReceiver", Permission = "com.google.android.c2dm.permission.SEND", Exported = false)]
    public class AlleriaBroadcastReceiver : BroadcastReceiver
    {
        public event System.Action<Context, Intent> Receive;


        #region Overrides of BroadcastReceiver

        /// <summary>
        /// The null check keeps a receiver with no subscribers from throwing.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            if (Receive != null)
            {
                Receive(context, intent);
            }
        }

        #endregion
    }

    #endregion
}
