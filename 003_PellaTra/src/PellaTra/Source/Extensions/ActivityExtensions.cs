/*
 * Extends Context with a dp-to-pixel conversion that scales non-negative values and returns
 * negative ones, such as MatchParent (-1), unchanged.
 */
using Android.Content;
using PellaTra.Logic;

namespace PellaTra.Extensions
{
    public static class ActivityExtensions
    {
        public static int DpToPx(this Context context, int dp)
        {
            if (dp >= 0)
            {
                return CommonLogic.DpToInt(context as Android.App.Activity, dp);
            }
            else
            {
                return dp;
            }
        }
    }
}
