/*
 * Contract for returning a response as a string.
 */
namespace PellaTra.Interfaces
{
    public interface ISurveyControlGetResponse
    {
        string GetResponse();
    }
}
