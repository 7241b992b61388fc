/*
 * Builds one survey page per active audit item of the given audit, titling each with the localized
 * question label and its number and passing the item's AuditItemId as the page parameter.
 */
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Logic;

namespace PellaTra.FragmentAdapters
{
    public class AuditFragmentAdapter : FragmentAdapterBase
    {
        public AuditFragmentAdapter(AndroidX.Fragment.App.FragmentManager fragmentManager, int auditId) : base(fragmentManager)
        {
            FragmentDefs = new JavaList<FragmentDef>();

            var auditItems = DbLogic.GetActiveAuditItemsForAudit(auditId);
            // The loop index is 1-based for the title, so the item at index 0 becomes "<label> 1";
            // an audit with no active items yields no pages.
            for (int i = 1; i < auditItems.Count + 1; i++)
            {
                var titleText = string.Format("{0} {1}", Android.App.Application.Context.GetText(Resource.String.survey_pager_question), i);
                FragmentDefs.Add(new FragmentDef(titleText, typeof(SurveyItemFragment), auditItems[i-1].AuditItemId));
            }
        }
    }
}
