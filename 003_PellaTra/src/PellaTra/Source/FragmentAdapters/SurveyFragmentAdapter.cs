/*
 * Builds one tab per active survey item of the given survey, passing each item's SurveyItemId as
 * the fragment parameter.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Logic;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class SurveyFragmentAdapter : FragmentAdapterBase
    {
        public SurveyFragmentAdapter(FragmentManager fragmentManager, long surveyId) : base(fragmentManager)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>();

            JavaList<SurveyItem> surveyItems = DbLogic.GetActiveSurveyItemsForSurvey(surveyId);

            // Titles are numbered from 1 while items are read at i - 1, so three items give titles
            // ending 1, 2 and 3.
            for (int i = 1; i < surveyItems.Count + 1; i++)
            {
                string title = SharedLogic.ApplySurveyItemFlavour(Resource.String.fragment_title_survey_item) + " " + i.ToString();

                list.Add(new FragmentDef(title, typeof(SurveyItemFragment), surveyItems[i - 1].SurveyItemId));
            }

            FragmentDefs = list;
        }

    }
}
