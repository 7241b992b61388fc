/*
 * Builds table rows and row layout parameters for label-style text views, with margins converted
 * from dp or from screen percentages.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using PellaTra.Helpers;

using String = System.String;

namespace PellaTra.Logic
{
    internal static class LayoutLogic
    {
        #region LAYOUT

        /// <summary>
        /// Returns a row holding one full-width label styled as LabelSmall.
        /// </summary>
        public static TableRow CreateKeyTableRow(Activity Context, string Key)
        {
            // Create the parent Table Row
            var myRow = new TableRow(Context);

            // Create the key text view
            var myKey = new TextView(Context)
            { LayoutParameters = GetRowLayoutParamsForSingleFullView(Context), Text = Key };

            TextViewCompat.SetTextAppearance(myKey, Resource.Style.LabelSmall);

            myRow.AddView(myKey);

            return myRow;
        }

        /// <summary>
        /// A width of 0 with weight 1 makes the view fill the row's free width, with 5 dp side
        /// margins and a 10 dp top margin.
        /// </summary>
        public static TableRow.LayoutParams GetRowLayoutParamsForSingleFullView(Activity Context)
        {
            // Create the key text for formatting
            return new TableRow.LayoutParams(0)
            {
                Height = ViewGroup.LayoutParams.WrapContent,
                LeftMargin = CommonLogic.DpToInt(Context, 5), RightMargin = CommonLogic.DpToInt(Context, 5), TopMargin = CommonLogic.DpToInt(Context, 10),
                Weight = 1
            };
        }

        /// <summary>
        /// Uses 25 percent side margins, so the view takes roughly the middle half of the row.
        /// </summary>
        public static TableRow.LayoutParams GetRowLayoutParamsForSingleHalfView(Activity Context)
        {
            // Create the key text for formatting
            return new TableRow.LayoutParams(0)
            {
                Height = ViewGroup.LayoutParams.WrapContent,
                LeftMargin = CommonLogic.PercentToInt(Context, 25),
                RightMargin = CommonLogic.PercentToInt(Context, 25),
                TopMargin = CommonLogic.DpToInt(Context, 10),
                Weight = 1
            };
        }

        #endregion
    }
}
