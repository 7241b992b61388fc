/*
 * Shows the mandatory, uncompleted, active surveys for a login site. Each survey opens in
 * SurveyActivity, and the list is rebuilt after every Ok return until none remain, when it
 * finishes with Ok. The site comes from an intent extra or from LoginData.SiteUniqueId, and the
 * time id from an extra or from LoginData.OpenTimeId. With no site, or no surveys, the screen
 * finishes Ok at once without a layout. Cancel returns Canceled and can be hidden through an
 * extra.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.ListAdapters;
using PellaTra.Logic;


namespace PellaTra.Activities
{
    [Activity(
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        WindowSoftInputMode  = SoftInput.AdjustPan
    )]
    public class TransSurveyActivity : BaseActivity
    {
        /// <summary>
        /// The site id is sent as a string and parsed as a Guid.
        /// </summary>
        public const string ExtraLoginSiteUniqueId = "LoginSiteUniqueId";  // Guid
        public const string ExtraRemoveCancel      = "RemoveCancel";       // bool
        public const string ExtraTimeId            = "TimeId";             // int

        private ListView LstSurveys;
        private Site     LoginSite;
        /// <summary>
        /// This is null unless the intent carried a time id of 0 or more.
        /// </summary>
        private int?     TimeId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // -1 is the default when the extra is absent, so any negative value counts as no
                // time id, while 0 is kept.
                int intTimeId = this.Intent.GetIntExtra(ExtraTimeId, -1);
                if (intTimeId > -1)
                {
                    this.TimeId = intTimeId;
                }

                string    strLoginSiteUniqueId = this.Intent.GetStringExtra(ExtraLoginSiteUniqueId);
                Guid?     LoginSiteUniqueId    = null;
                // TryParse fails for a missing or malformed string, which leaves the value null so
                // the lookup falls back to LoginData.SiteUniqueId.
                if (System.Guid.TryParse(strLoginSiteUniqueId, out System.Guid tmpSiteUniqueId))
                {
                    LoginSiteUniqueId = tmpSiteUniqueId;
                }
                this.LoginSite                 = DbLogic.GetSite(LoginSiteUniqueId ?? AlleriaApplication.LoginData.SiteUniqueId);

                if (this.LoginSite == null)
                {
                    // Skip this and move on
                    SetResult(Result.Ok);
                    Finish();
                    return;
                }

                // An explicit time id takes priority over the open time id from LoginData.
                var lstSurveys = DbLogic.GetActiveUncompletedSurveysForSite(this.LoginSite.SiteId,                       timeId:TimeId ?? AlleriaApplication.LoginData.OpenTimeId, mandatoryOnly:true);
                if ((lstSurveys == null) || (lstSurveys.Count == 0))
                {
                    // Skip this and move on
                    SetResult(Result.Ok);
                    Finish();
                    return;
                }

                // Set our view from the "Layout resource.
                this.SetContentView(Resource.Layout.TransSurveyView);

                var tvHeading        = this.FindViewById<TextView>(Resource.Id.TransSurvey_LblHeading);
                var tvSummary        = this.FindViewById<TextView>(Resource.Id.TransSurvey_LblSummary);
                var btnCancel        = this.FindViewById<Button>(Resource.Id.TransSurvey_BtnCancel);

                tvHeading.Text       = SharedLogic.ApplySurveyFlavour(Resource.String.TransSurvey_Heading);
                tvSummary.Text       = SharedLogic.ApplySurveyFlavour(Resource.String.TransSurvey_Summary);

                // Grab a reference to the ListView
                LstSurveys           = this.FindViewById<ListView>(Resource.Id.TransSurvey_LstSurveys);


                // Attach adapters and event handlers
                btnCancel.Click     += BtnCancel_Click;
                LstSurveys.ItemClick+= LstSurveys_ItemClick;


                // The adapter receives the raw TimeId, which may be null, not the fallback used
                // for the query.
                var adapter                  = new SurveyDetailAdapter(this, lstSurveys, this.TimeId, LoginSite.SiteId);
                LstSurveys.Adapter           = adapter;

                bool blnRemoveCancel         = this.Intent.GetBooleanExtra(ExtraRemoveCancel, false);
                // Gone removes the button from the layout entirely instead of leaving an empty
                // gap.
                btnCancel.Visibility         = blnRemoveCancel ? ViewStates.Gone : ViewStates.Visible;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransSurveyActivity.OnCreate", ex);
                throw;
            }
        }


        private void LstSurveys_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // The adapter's item id for the clicked row is passed on as the survey id.
                long        SurveyId = e.Id;
                var intent           = new Intent(this, typeof(SurveyActivity));
                intent.PutExtra("SurveyId", SurveyId);
                intent.PutExtra("SiteId",   LoginSite.SiteId);
                // TimeId is forwarded only when this screen was given one.
                if (TimeId.HasValue)
                    intent.PutExtra(ExtraTimeId, TimeId.Value);
                StartActivityForResult(intent, (int)AlleriaApplication.StartActivityRequestCodes.Survey);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransSurveyActivity.LstSurveys_ItemClick", ex);
                throw;
            }
        }


        private void BtnCancel_Click(object sender, EventArgs e)
        {
            SetResult(Result.Canceled);
            Finish();
        }


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Any non-Ok return, whatever the request code, leaves the list as it was.
                if (resultCode == Result.Ok)
                {
                    var lstSurveys = DbLogic.GetActiveUncompletedSurveysForSite(LoginSite.SiteId, timeId:TimeId ?? AlleriaApplication.LoginData.OpenTimeId, mandatoryOnly:true);
                    if ((lstSurveys == null) || (lstSurveys.Count == 0))
                    {
                        // Skip this and move on
                        SetResult(Result.Ok);
                        Finish();
                        return;
                    }

                    // Set a new Adapter to update UI
                    var adapter        = new SurveyDetailAdapter(this, lstSurveys, this.TimeId, LoginSite.SiteId);
                    // LstSurveys was set in OnCreate; a result can only arrive after a list click,
                    // so it exists here.
                    LstSurveys.Adapter = adapter;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TransSurveyActivity.OnActivityResult", ex);
                throw;
            }
        }
    }
}
