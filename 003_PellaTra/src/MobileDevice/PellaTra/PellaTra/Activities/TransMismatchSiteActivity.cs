/*
 * Asks whether a scan at a mismatched site is a log in or a log out, and records the answer in the
 * shared AlleriaApplication.ScanData. It then hands a result back to the caller. Choosing log in
 * with schedule support starts TransScheduleActivity. That screen's result is passed straight
 * back, so the caller gets one Ok or Canceled for both screens. ScheduleId and RequestedAction are
 * reset before that launch because TransScheduleActivity only shows its list when RequestedAction
 * is Login and ScheduleId is 0.
 */
using System;
// THIRD PARTY LIBRARY REFERENCES
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
// APPLICATION PROJECT REFERENCES
using PellaTra.Logic;

namespace PellaTra.Activities
{
    /// <summary>
    /// Because orientation and screen size changes are declared as handled, rotating the device
    /// does not recreate the activity, so OnCreate and its handler wiring run once.
    /// </summary>
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode  = SoftInput.AdjustPan
    )]
    public class TransMismatchSiteActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Failures are logged with the method name and then rethrown, so they still reach the
            // caller.
            try
            {
                base.OnCreate(savedInstanceState);

                // Set our view from the "Layout resource.
                SetContentView(Resource.Layout.TransMismatchSiteView);

                // Attach click handlers to the buttons
                var btnNext   = this.FindViewById<Button>(Resource.Id.TransMismatchSite_BtnNext);
                var btnCancel = this.FindViewById<Button>(Resource.Id.TransMismatchSite_BtnCancel);
                btnNext.Click   += BtnNext_Click;
                btnCancel.Click += BtnCancel_Click;

                var tvSiteHeading = this.FindViewById<TextView>(Resource.Id.TransMismatchSite_LblSiteHeading);
                var tvSiteName    = this.FindViewById<TextView>(Resource.Id.TransMismatchSite_TxtSiteName);
                var rbLogIn       = this.FindViewById<RadioButton>(Resource.Id.TransMismatchSite_RbLogIn);
                var rbLogOut      = this.FindViewById<RadioButton>(Resource.Id.TransMismatchSite_RbLogOut);

                // Each label goes through ApplySiteFlavour instead of being set from its resource
                // string directly.
                tvSiteHeading.Text = SharedLogic.ApplySiteFlavour(Resource.String.TransMismatchSite_SiteHeading);
                tvSiteName.Text    = SharedLogic.ApplySiteFlavour(Resource.String.TransactionScan_SiteName);
                rbLogIn.Text       = SharedLogic.ApplySiteFlavour(Resource.String.TransMismatchSite_RbLogIn);
                rbLogOut.Text      = SharedLogic.ApplySiteFlavour(Resource.String.TransMismatchSite_RbLogOut);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransMismatchSiteActivity.OnCreate", ex);
                throw;
            }
        }


        private void BtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // These are set before the branch, so they apply on both paths, including log out.
                AlleriaApplication.ScanData.ScheduleId     = 0;
                AlleriaApplication.ScanData.RequestedAction = SharedLogic.ActionTypeEnum.Login;
                // The radio button is read when Next is pressed. If neither option is checked this
                // is false and the log out path is taken.
                bool blnLogIn = this.FindViewById<RadioButton>(Resource.Id.TransMismatchSite_RbLogIn).Checked;

                if (blnLogIn)
                {
                    AlleriaApplication.ScanData.MismatchSiteType = "login";

                    if (SharedLogic.SupportSchedules)
                    {
                        // The request code 0 is not checked in OnActivityResult, which forwards
                        // any result.
                        StartActivityForResult(typeof(TransScheduleActivity), 0);
                    }
                    else
                    {
                        // No schedules
                        SetResult(Result.Ok);
                        // Without schedule support, ScheduleId stays at the 0 set above.
                        Finish();
                    }
                }
                else
                {
                    AlleriaApplication.ScanData.MismatchSiteType = "logout";
                    SetResult(Result.Ok);
                    Finish();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransMismatchSiteActivity.BtnNext_Click", ex);
                throw;
            }
        }


        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Cancel leaves ScanData untouched, so any values set by an earlier Next press remain.
            SetResult(Result.Canceled);
            Finish();
        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // This relays the schedule screen's outcome: Ok from its Next, or Canceled from its
            // Cancel or the back button.
            SetResult(resultCode);
            Finish();
        }
    }
}
