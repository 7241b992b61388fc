/*
 * Fills a list with the steps of a directions result, one row per step showing its distance and
 * its HTML instructions. Each call to GetView reuses or inflates a row, sizes its labels from the
 * display width and binds the step at that position.
 */
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Text;
using PellaTra.Logic;
using BrataNor.Models;

namespace PellaTra.ListAdapters
{
    internal class MapDirectionsDetailAdapter : BaseAdapter
    {
        private readonly Activity Activity;
        /// <summary>
        /// Steps shown, indexed directly by list position.
        /// </summary>
        private readonly Android.Runtime.JavaList<DirectionsResult.Step> Objects;

        public MapDirectionsDetailAdapter(Activity activity, Android.Runtime.JavaList<DirectionsResult.Step> objects)
        {
            this.Activity = activity;
            this.Objects = objects;
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return Objects[position].ToJavaObject();
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            DirectionsResult.Step obj = Objects[position];

            // A recycled row is reused; a new one is inflated against the parent without being
            // attached to it.
            LinearLayout row = (LinearLayout)(convertView ?? Activity.LayoutInflater.Inflate(Resource.Layout.MapDirectionsDetailRow, parent, false));

            LinearLayout layout = row.FindViewById<LinearLayout>(Resource.Id.layoutMapDirectionsDetailRow);
            LinearLayout.LayoutParams layoutParam = (LinearLayout.LayoutParams)layout.LayoutParameters;

            TextView lblDistance = row.FindViewById<TextView>(Resource.Id.lblMapDirectionsRowDistance);
            TextView lblInstructions = row.FindViewById<TextView>(Resource.Id.lblMapDirectionsRowInstructions);

            // The margin value 10 is run through CommonLogic.DpToInt and written into the row
            // layout's parameters.
            layoutParam.LeftMargin = CommonLogic.DpToInt(Activity, 10);

            var screenWidth = CommonLogic.GetDisplayWidth(Activity);

            // Distance label takes 30% of the display width, e.g. 1080 gives 324; the instructions
            // label is set to the full width.
            lblDistance.SetWidth((int)(screenWidth * 0.3));
            lblInstructions.SetWidth(screenWidth);

            // Steps without a distance hide the label entirely, so it takes no space in the row.
            if (obj.distance == null)
            {
                lblDistance.Visibility = ViewStates.Gone;
            }
            else
            {
                lblDistance.Visibility = ViewStates.Visible;
                lblDistance.Text = obj.distance.text;
            }

            // Escaped angle brackets are turned back into tags before parsing, so
            // "&lt;b&gt;Left&lt;/b&gt;" renders a bold "Left".
            lblInstructions.TextFormatted = HtmlCompat.FromHtml(obj.html_instructions.Replace("&lt;", "<").Replace("&gt;", ">"), HtmlCompat.FromHtmlModeLegacy);

            return row;
        }

        public override int Count => Objects.Count;
    }
}
