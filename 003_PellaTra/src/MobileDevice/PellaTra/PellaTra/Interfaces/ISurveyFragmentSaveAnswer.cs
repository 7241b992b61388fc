/*
 * Contract for saving an answer given an int time id and a long site id.
 */
namespace PellaTra.Interfaces
{
    public interface ISurveyFragmentSaveAnswer
    {
        void SaveAnswer(int timeId, long siteId);
    }
}
