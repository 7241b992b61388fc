/*
 * Lists the surveys returned for the employee's open time and current site, and opens
 * SurveyActivity for the tapped row. The list and its adapter are rebuilt from the database on
 * every OnResume. When no employee is set, OnResume returns early and leaves the list and the
 * empty-state label untouched.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Linq;
using Android.Content;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Activities;
using Application = Android.App.Application;

namespace PellaTra.Fragments
{
    public class MainSurveyFragment : FragmentBase, IFragmentCallback
    {
        /// <summary>
        /// Starts empty and is replaced on each resume.
        /// </summary>
        JavaList<Survey> Surveys = new JavaList<Survey>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                View v = inflater.Inflate(Resource.Layout.activity_survey_list, container, false);
                ListView lstSurveys = v.FindViewById<ListView>(Resource.Id.lstSurveys);

                lstSurveys.ItemClick += LstSurveys_ItemClick;

                return v;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainSurveyFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                if (AlleriaApplication.Employee == null)
                {
                    return;
                }

                // Surveys are loaded only when both an open time and the login site are found;
                // otherwise the list is emptied.
                var time = DbLogic.GetOpenTime(AlleriaApplication.Employee.EmployeeId);
                var site = DbLogic.GetSite(AlleriaApplication.LoginData.SiteUniqueId);
                if (time != null && site != null)
                {
                    Surveys = DbLogic.GetActiveUncompletedSurveysForSite(site.SiteId, time.TimeId, false);
                }
                else
                {
                    Surveys = new JavaList<Survey>();
                }

                ListView lstSurveys = View.FindViewById<ListView>(Resource.Id.lstSurveys);

                // A new adapter is built on every resume, so the ListView always shows the list
                // just loaded.
                SurveyDetailAdapter surveyDetailAdapter = new SurveyDetailAdapter(Activity, Surveys, null, null);
                lstSurveys.Adapter = surveyDetailAdapter;

                TextView lblNone = View.FindViewById<TextView>(Resource.Id.lblNone);
                // The empty-state label gets the noSurveys text only when the list is empty, and
                // its visibility then follows whether that text is blank.
                lblNone.Text = Surveys.Count <= 0 ? SharedLogic.ApplySurveyFlavour(Resource.String.noSurveys) : "";
                if (lblNone.Text == "")
                {
                    lblNone.Visibility = ViewStates.Gone;
                }
                else
                {
                    lblNone.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainSurveyFragment.OnResume", ex);
                throw;
            }
        }

        private void LstSurveys_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // The row id reported by the adapter goes to SurveyActivity as the long "SurveyId"
                // extra. The result comes back to the host activity under the Survey request code.
                long sid = e.Id;
                Intent intent = new Intent(Activity, typeof(SurveyActivity));
                intent.PutExtra("SurveyId", sid);
                Activity.StartActivityForResult(intent, (int)AlleriaApplication.StartActivityRequestCodes.Survey);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainSurveyFragment.LstSurveys_ItemClick", ex);
                throw;
            }
        }

        public void OnFocus()
        {
        }

        public void OnBlur()
        {
        }
    }
}
