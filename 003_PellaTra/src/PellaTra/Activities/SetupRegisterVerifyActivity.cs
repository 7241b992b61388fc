/*
 * Collects an activation code during registration and hands it to a background task. Typing
 * toggles the verify button through ValidateCode, so the button is enabled only while the box
 * holds text. Pressing it stores the trimmed code, shows a blocking progress dialog and queues an
 * ActivationCodeTask. When the queue reports back, OnTaskCompleted reads the outcome from default
 * shared preferences rather than from its arguments, then either closes the screen or shows a
 * message. Cancelling, after a yes/no prompt, clears all registration data and closes.
 */
using System;

using Android.App;
using Android.OS;
using Android.Text;
using Android.Widget;

using PellaTra.Helpers;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;

using Ext = AndroidX.Preference;

namespace PellaTra.Activities
{
    [Activity]
    public class SetupRegisterVerifyActivity : BaseActivity
    {
        // Controls.
        protected Button BtnVerify;
        protected EditText EditTxtCode;

        // Working dialogs.
        protected ProgressDialog ProgDlgWorking;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SetupRegisterVerify);

            BtnVerify = FindViewById<Button>(Resource.Id.BtnVerify);
            BtnVerify.Click += BtnVerify_Click;

            Button btnCancel = FindViewById<Button>(Resource.Id.BtnCancel);
            btnCancel.Click += BtnCancel_Click;

            EditTxtCode = FindViewById<EditText>(Resource.Id.EditTxtCode);
            EditTxtCode.AfterTextChanged += EditTxtCode_AfterTextChanged;
        }

        private void EditTxtCode_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            ValidateCode();
        }

        private void BtnVerify_Click(object sender, EventArgs e)
        {
            // Checked again here as well as on each text change; an empty box shows the alert and
            // queues nothing.
            if (!ValidateCode())
            {
                DialogLogic.ShowSimpleAlertDialog(this, GetString(Resource.String.InvalidData), GetString(Resource.String.DataValidationActivationCode));
                return;
            }

            ProgDlgWorking = DialogLogic.ShowBlockingProgressDialog(this, null, GetString(Resource.String.Working));
            RegistrationLogic.StoreActivationCode(EditTxtCode.Text.Trim());
            TaskQueue.Instance.Queue(new ActivationCodeTask());
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogLogic.ShowYesNoAlertDialog(this, GetString(Resource.String.VerificationCancel), GetString(Resource.String.CancelVerificationConfirmation), CancelRegistrationConfirmation);
        }

        private void CancelRegistrationConfirmation()
        {
            RegistrationLogic.ClearAll();
            AlleriaApplication.CancelledRegistrationVerification = true; // No longer in-registration.
            Finish();
        }

        private bool ValidateCode()
        {
            // The button state is updated each time validation runs, and that same flag is the
            // return value.
            BtnVerify.Enabled = (!string.IsNullOrEmpty(EditTxtCode.Text));
            return BtnVerify.Enabled;
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // taskEnum and result are not read; success or failure comes from flags left in
                // the default shared preferences.
                Android.Content.ISharedPreferences sharedPrefs = Ext.PreferenceManager.GetDefaultSharedPreferences(this);

                bool bIsVerified = sharedPrefs.GetBoolean("VerificationComplete", false);
                if (bIsVerified)
                {
                    Finish(); // Close the activity.
                }
                else
                {
                    // Falls back to a generic help-desk string when no message was stored.
                    string message = sharedPrefs.GetString("VerificationMessage", GetString(Resource.String.VerificationContactHelpDesk));
                    DialogLogic.ShowSimpleAlertDialog(this, GetString(Resource.String.VerificationInvalid), message, () =>
                    {
                        // Runs from the alert's callback, after the user responds. If
                        // VerificationInvalid is true, all registration data is wiped and the
                        // screen closes; otherwise only the verification details are cleared and
                        // the user stays to enter another code.
                        if (sharedPrefs.GetBoolean("VerificationInvalid", false))
                        {
                            RegistrationLogic.ClearAll();
                            AlleriaApplication.CancelledRegistrationVerification = true; // Causes restart of full settings activity.
                            Finish();
                        }
                        else
                        {
                            RegistrationLogic.ClearVerificationDetails(null);
                        }
                    });
                }

                // Dismissed only if the dialog exists and is still showing, which covers a
                // completion that arrives without a preceding verify click.
                if (ProgDlgWorking != null && ProgDlgWorking.IsShowing)
                {
                    ProgDlgWorking.Dismiss();
                }
            }
            catch (Exception ex)
            {
                // Logged with no employee, then rethrown so the failure still reaches the caller.
                SharedLogic.LogException(null, "SetupRegisterVerifyActivity.OnTaskCompleted", ex);
                throw;
            }
        }
    }
}
