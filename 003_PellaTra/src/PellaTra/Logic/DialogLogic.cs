/*
 * Small helpers that build and show Android alert dialogs and a blocking progress dialog, passing
 * the button taps back as optional callbacks.
 */
using System;

using Android.App;
using Android.Content;

namespace PellaTra.Logic
{
    public static class DialogLogic
    {
        /// <summary>
        /// Shows a one-button dialog. The OK callback may be null, in which case tapping OK only
        /// dismisses the dialog.
        /// </summary>
        public static void ShowSimpleAlertDialog(Android.Content.Context context, string title, string message, Action okButtonOnClick = null)
        {
            var myAlertDialogBuilder = new Android.App.AlertDialog.Builder(context);

            myAlertDialogBuilder.SetTitle(title);
            myAlertDialogBuilder.SetMessage(message);
            myAlertDialogBuilder.SetPositiveButton(Resource.String.Ok, (object sender, DialogClickEventArgs e) =>
            {
                okButtonOnClick?.Invoke();
            });

            myAlertDialogBuilder.Show();
        }

        /// <summary>
        /// Yes runs yesButtonOnClick and No runs the optional noButtonOnClick. Both calls are
        /// null-safe.
        /// </summary>
        public static void ShowYesNoAlertDialog(Android.Content.Context context, string title, string message, Action yesButtonOnClick, Action noButtonOnClick = null)
        {
            var myAlertDialogBuilder = new Android.App.AlertDialog.Builder(context);

            myAlertDialogBuilder.SetTitle(title);
            myAlertDialogBuilder.SetMessage(message);
            myAlertDialogBuilder.SetPositiveButton(Resource.String.Yes, (object sender, DialogClickEventArgs e) =>
            {
                yesButtonOnClick?.Invoke();
            });
            myAlertDialogBuilder.SetNegativeButton(Resource.String.No, (object sender, DialogClickEventArgs e) =>
            {
                noButtonOnClick?.Invoke();
            });

            myAlertDialogBuilder.Show();
        }

        /// <summary>
        /// The dialog is indeterminate and cannot be cancelled by the user, so the caller must keep
        /// the returned instance and dismiss it.
        /// </summary>
        public static ProgressDialog ShowBlockingProgressDialog(Android.Content.Context context, string title, string message)
        {
            return ProgressDialog.Show(context, title, message, true, false);
        }
    }
}
