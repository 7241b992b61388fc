/*
 * Lets the logged-in employee confirm or correct the logout time of an open auto-logout time
 * record, then walks them through the survey and extra-data screens before returning. OnCreate
 * loads the record into Time and proposes a logout time. The date button opens a date dialog whose
 * callback opens a time dialog, and the time callback rebuilds SelectedLogoutDate and validates
 * it, storing any message as the button's Error. OK saves the record once that Error is empty and
 * starts the survey screen (when surveys are enabled) or the extra-data screen. OnActivityResult
 * chains or repeats these screens until extra data returns Ok, then finishes with Ok.
 */
#region using

using System;
using Android.App;
using Android.OS;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using zalbeRex.Helpers;

#endregion

namespace PellaTra.Activities
{
    /// <summary>
    /// Finishes with Canceled when no open auto-logout record exists for the current employee,
    /// otherwise with Ok after the extra-data screen succeeds.
    /// </summary>
    [Activity]
    public class AutoLogoutActivity : BaseActivity
    {
        #region Private Fields

        /// <summary>
        /// Request codes that OnActivityResult uses to tell which child screen returned.
        /// </summary>
        private const int RequestSurveys = 1;
        private const int RequestExtraData = 2;
        /// <summary>
        /// Dialog ids passed to ShowDialog and matched in OnCreateDialog.
        /// </summary>
        private const int DialogDate = 0;
        private const int DialogTime = 1;

        private bool DateSelected;
        private DateTime SelectedLogoutDate;
        /// <summary>
        /// Holds only the day chosen in the date dialog until the time dialog adds hours and
        /// minutes to it.
        /// </summary>
        private DateTime PickedLogoutDate;
        private DateTime LoginDate;
        /// <summary>
        /// The open record loaded in OnCreate; the launch helpers read its ids from here.
        /// </summary>
        private Time Time;

        #endregion

        #region Protected Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Get Open Auto Logout Time
                Time = AlleriaApplication.Employee == null ? null : DbLogic.GetOpenAutoLogoutTime(AlleriaApplication.Employee.EmployeeId);
                // Returns before SetContentView, so no layout is shown when there is nothing to
                // confirm, including when no employee is logged in.
                if (Time == null)
                {
                    SetResult(Result.Canceled);
                    Finish();
                    return;
                }

                // Set view
                SetContentView(Resource.Layout.fragment_auto_logout);

                // Get controls
                var txtDate = FindViewById<Button>(Resource.Id.autoLogoutFragment_txtDate);
                var btnOk = FindViewById<Button>(Resource.Id.autoLogoutFragment_btnOk);

                // Set selected date
                LoginDate = Time.LoginDateTime;
                // An unset or default logout time is replaced by login plus the allowed hours,
                // e.g. login 08:00 with AutoLogoutHours 10 proposes 18:00 the same day.
                SelectedLogoutDate = Time.LogoutDateTime == null || Time.LogoutDateTime == new DateTime() ? Time.LoginDateTime.AddHours(Time.AutoLogoutHours) : Time.LogoutDateTime.Value;
                DateSelected = true;

                // Set description
                txtDate.Text = SelectedLogoutDate.ToString("dd/MM/yyyy HH:mm");

                // Set event handlers
                txtDate.Click += BtnDate_Click;
                btnOk.Click += BtnOk_Click;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AutoLogoutActivity.OnCreate", ex);
                throw;
            }
        }

        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case DialogDate:
                    // DatePickerDialog takes a zero-based month, so March (3) is passed as 2.
                    return new DatePickerDialog(this, OnDateSet, SelectedLogoutDate.Year, SelectedLogoutDate.Month - 1, SelectedLogoutDate.Day);

                case DialogTime:
                    // The final true selects the 24-hour clock, matching the HH:mm label.
                    return new TimePickerDialog(this, OnTimeSet, SelectedLogoutDate.Hour, SelectedLogoutDate.Minute, true);
            }

            // Any other id yields no dialog.
            return null;
        }

        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // The time dialog appears after this callback returns, so PickedLogoutDate is set
            // before OnTimeSet reads it.
            ShowDialog(DialogTime);
            PickedLogoutDate = e.Date;
        }

        private void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Get controls
            var txtDate = FindViewById<Button>(Resource.Id.autoLogoutFragment_txtDate);

            // Update result
            SelectedLogoutDate = PickedLogoutDate.Add(new TimeSpan(e.HourOfDay, e.Minute, 0));

            // Update label
            txtDate.Text = SelectedLogoutDate.ToString("dd/MM/yyyy HH:mm");

            // Validate time
            string errorMessage = string.Empty;
            // The hour limit falls back from the record to the employee and then to the shared
            // maximum; a failed check puts the message on the button as its Error, which blocks
            // BtnOk_Click.
            if (AutoLogoutHelper.Validate(SelectedLogoutDate, Time?.AutoLogoutHours ?? AlleriaApplication.Employee?.AutologoutHours ?? zalbeRex.Constants.MAX_LOGOUT_TIME, LoginDate, ref errorMessage))
                txtDate.Error = null;
            else
                txtDate.Error = errorMessage;

            DateSelected = true;
        }

        private void BtnDate_Click(object sender, EventArgs e)
        {
            ShowDialog(DialogDate);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // A pending validation error leaves the screen open with nothing saved.
                if (!string.IsNullOrEmpty(FindViewById<Button>(Resource.Id.autoLogoutFragment_txtDate).Error))
                    return;

                // Save
                SaveAutoLogout();

                // Surveys
                if (AlleriaApplication.EnableFeatureSurveys)
                {
                    // Start Activity Transaction Surveys
                    StartTransSurveyActivity();
                }
                else
                {
                    // Extra data
                    StartExtraDataActivity();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AutoLogoutActivity.BtnOk_Click", ex);
                throw;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            try
            {
                switch (requestCode)
                {
                    // Remind Surveys
                    case RequestSurveys:
                        // Any result other than Ok starts the survey screen again, so surveys
                        // cannot be skipped once the time is saved.
                        if (resultCode == Result.Ok)
                        {
                            StartExtraDataActivity();
                        }
                        else
                        {
                            // Start Activity Transaction Surveys
                            StartTransSurveyActivity();
                        }
                        break;

                    // Extra data
                    case RequestExtraData:
                        if (resultCode == Result.Ok)
                        {
                            // Return result
                            SetResult(Result.Ok);
                            Finish();
                        }
                        else
                        {
                            // The extra-data screen is relaunched until it returns Ok; only then
                            // does this activity return Ok.
                            StartExtraDataActivity();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AutoLogoutActivity.OnActivityResult", ex);
                throw;
            }
        }

        private void StartTransSurveyActivity()
        {
            var transSurveyActivity = new Android.Content.Intent(this, typeof(TransSurveyActivity));

            transSurveyActivity.PutExtra("LoginSiteUniqueId", Time.InSiteUniqueId?.ToString());
            // RemoveCancel is passed to both child screens, in keeping with the relaunch loop in
            // OnActivityResult.
            transSurveyActivity.PutExtra("RemoveCancel", true);
            transSurveyActivity.PutExtra("TimeId", Time.TimeId);

            StartActivityForResult(transSurveyActivity, RequestSurveys);
        }

        private void StartExtraDataActivity()
        {
            var extraDataActivity = new Android.Content.Intent(this, typeof(TransExtraDataActivity));

            extraDataActivity.PutExtra("EmployeeId", Time.EmployeeId.ToString());
            extraDataActivity.PutExtra("RemoveCancel", true);
            extraDataActivity.PutExtra("TimeId", Time.TimeId);

            StartActivityForResult(extraDataActivity, RequestExtraData);
        }

        private void SaveAutoLogout()
        {
            // Reloads the record rather than saving Time, so the stored copy gets the changes.
            var time = DbLogic.GetOpenAutoLogoutTime(AlleriaApplication.Employee.EmployeeId);
            if (DateSelected)
            {
                // The logout site is copied from the login site, so the session starts and ends at
                // the same place.
                time.OutSiteRef = time.InSiteRef;
                time.OutSiteUniqueId = time.InSiteUniqueId;
                time.OutUnknownSiteType = time.InUnknownSiteType;

                time.LogoutDateTime = SelectedLogoutDate;
                // Marking it unsynced lets a later data sync send the new logout time.
                time.IsInSync = false;

                // Adds the G work code at most once: null becomes G, AB becomes ABG, AGB stays as
                // is.
                if (time.WorkCodes == null)
                    time.WorkCodes = "G";
                else if (time.WorkCodes.IndexOf('G') < 0)
                    time.WorkCodes = time.WorkCodes + "G";
            }

            // Close auto logout
            time.IsAutoLogoutHandled = true;

            // Save
            DbLogic.SaveTime(time);
        }

        #endregion
    }
}
