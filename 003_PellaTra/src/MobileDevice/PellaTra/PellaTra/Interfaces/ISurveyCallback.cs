using Android.Runtime;

namespace PellaTra.Interfaces
{
    public interface ISurveyCallback
    {
        bool   IsEndpoint               { get; }
        bool   IsPagingEnabled          { get; } // Determines whether we can page.  Paging will be disabled if the current page has a required question that hasn't been answered
        bool   AreQuestionsAnswered     { get; }

        long   CurrentSurveyItemId      { get; }

        void   SetNavigationState(bool navigating);

        void   StoreInHistory();

        JavaList<string> GetPhotoPathsForItem(long surveyItemId);

        bool      IsMultiSelectItemChecked(long surveyItemId, string text);

        void      SetMultiSelectItem(long surveyItemId,  string text, bool check);

        JavaList<string> GetMultiSelectItems(long surveyItemId);
    }
}
