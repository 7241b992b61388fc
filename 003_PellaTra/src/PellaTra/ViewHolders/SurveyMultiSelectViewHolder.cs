/*
 * Holds a survey multi-select row's description text and selection checkbox.
 */
using Android.Widget;

namespace PellaTra.ViewHolders
{
    public class SurveyMultiSelectViewHolder : Java.Lang.Object
    {
        public TextView TxtDescription { get; set; }
        public CheckBox ChkBoxSelected { get; set; }
    }
}
