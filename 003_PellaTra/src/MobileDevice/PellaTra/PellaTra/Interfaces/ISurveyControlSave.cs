/*
 * Declares a single Save method that takes an integer response id.
 */
namespace PellaTra.Interfaces
{
    public interface ISurveyControlSave
    {
        void Save(int responseId);
    }

}
