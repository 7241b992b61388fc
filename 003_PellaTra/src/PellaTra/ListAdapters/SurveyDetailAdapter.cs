/*
 * Binds survey records to list rows that show the survey name, its validity dates and a start
 * button, and opens the survey screen when that button is pressed. GetView fills a new or recycled
 * row from the Survey at that position and stores the survey id on the button. The click handler
 * reads that id back and launches SurveyActivity for a result, adding the site and time ids given
 * to the constructor when they are set.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using PellaTra.Activities;
using PellaTra.Db;
using PellaTra.Logic;
using Java.Lang;
using String = System.String;
using Object = Java.Lang.Object;
using Android.Runtime;

namespace PellaTra.ListAdapters
{
    public class SurveyDetailAdapter : BaseAdapter
    {
	    /// <summary>
	    /// Hosting activity: it inflates rows and starts SurveyActivity, so the result comes back
	    /// to its OnActivityResult.
	    /// </summary>
	    readonly Activity Activity;
        readonly JavaList<Survey> Objects;

        /// <summary>
        /// Optional context passed on to SurveyActivity; when null, the matching extra is left out
        /// of the intent.
        /// </summary>
        readonly int? TimeId;
        readonly long? SiteId;

	    public SurveyDetailAdapter(Activity activity, JavaList<Survey> objects, int? timeId = null, long? siteId = null)
        {
            Activity = activity;
            Objects = objects;

            TimeId = timeId;
            SiteId = siteId;
        }


        public override Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            // Row ids are survey ids, not positions.
            return Objects[position].SurveyId;
        }

        public override int Count => Objects.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Objects[position];

            // Use recycled view
            var view = (RelativeLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.survey_summary, parent, false));

            // No view holder is kept, so the child views are looked up again on every bind.
            var txtVwHeading    = view.FindViewById<TextView>(Resource.Id.txtVwHeading   );
            var btnStartSurvey  = view.FindViewById<Button>(Resource.Id.btnStartSurvey  );
            var txtVwValidFrom  = view.FindViewById<TextView>(Resource.Id.txtVwValidFrom );
            var txtVwValidThrough   = view.FindViewById<TextView>(Resource.Id.txtVwValidThrough  );

            var survey = SharedLogic.ApplySurveyFlavour(Resource.String.survey);

            // Both date lines are cleared first, so a recycled row does not keep the dates of the
            // survey it showed before.
            txtVwValidFrom.Text = String.Empty;
            txtVwValidThrough.SetTextColor(Color.LightGray);

            txtVwValidThrough.Text = String.Empty;

            txtVwHeading.TextFormatted = AndroidX.Core.Text.HtmlCompat.FromHtml("<b>" + item.Name + "</b> ", AndroidX.Core.Text.HtmlCompat.FromHtmlModeLegacy);
            btnStartSurvey.Text = "Start " + survey;

            // With both dates, e.g. start 5 March and end 20 March, the from line reads "Valid
            // From: 05/03 To: 20/03".
            var dt = item.StartDate;
            if (dt != null)
            {
                if (item.EndDate != null)
                {
                    txtVwValidFrom.TextFormatted = AndroidX.Core.Text.HtmlCompat.FromHtml("Valid From: " + dt.Value.ToString("dd/MM") + 
                                                                                     " To: " + item.EndDate.Value.ToString("dd/MM"), AndroidX.Core.Text.HtmlCompat.FromHtmlModeLegacy);
                    txtVwValidFrom.Visibility = ViewStates.Visible;
                }
            }

            // A start date with no end date gives "Valid From: 05/03"; with no start date the from
            // line is hidden.
            dt = item.StartDate;
            if (dt != null)
            {
                if (item.EndDate == null)
                {
                    txtVwValidFrom.TextFormatted = AndroidX.Core.Text.HtmlCompat.FromHtml("Valid From: " + dt.Value.ToString("dd/MM"), AndroidX.Core.Text.HtmlCompat.FromHtmlModeLegacy);
                    txtVwValidFrom.Visibility = ViewStates.Visible;
                }
            }
            else
                txtVwValidFrom.Visibility = ViewStates.Gone;

            // The until line is filled only when there is an end date but no start date; with no
            // end date it is hidden.
            dt = item.EndDate;
            if (dt != null)
            {
                if (item.StartDate == null)
                {
                    txtVwValidThrough.TextFormatted = AndroidX.Core.Text.HtmlCompat.FromHtml("Valid Until: " + dt.Value.ToString("dd/MM"), AndroidX.Core.Text.HtmlCompat.FromHtmlModeLegacy);
                    txtVwValidThrough.Visibility = ViewStates.Visible;
                }
            }
            else
                txtVwValidThrough.Visibility = ViewStates.Gone;

            // The id travels on the button so the one shared click handler knows which survey was
            // pressed.
            btnStartSurvey.Tag = item.SurveyId;
            // Removing before adding keeps a single handler attached when the same button is bound
            // again after recycling.
            btnStartSurvey.Click -= BtnSurveys_Click;
            btnStartSurvey.Click += BtnSurveys_Click;

	        return view;
        }

	    void BtnSurveys_Click(object sender, EventArgs e)
        {
            try
            {
                var surveyId = Convert.ToInt64(((Button)sender).Tag);

                var intent = new Intent(Activity, typeof(SurveyActivity));
                intent.PutExtra("SurveyId", surveyId);

                // Extras are added only when set, so SurveyActivity finds them absent rather than
                // holding a value.
                if (SiteId != null)
                    intent.PutExtra("SiteId", (long) SiteId);

                if (TimeId != null)
                    intent.PutExtra("TimeId", (int)TimeId);

                Activity.StartActivityForResult (intent, (int)DataCache.SharedPreferences.RequestCodes.Survey);
            }
            catch (System.Exception ex)
            {
                // The failure is logged with the current employee and the handler name, then
                // rethrown so it still surfaces.
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyDetailAdapter.BtnSurveys_Click", ex);
                throw;
            }
        }
    }
}
