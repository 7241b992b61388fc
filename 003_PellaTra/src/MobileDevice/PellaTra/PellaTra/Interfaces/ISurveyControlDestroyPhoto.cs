/*
 * Single-method contract for DeletePhoto, with no arguments and no result.
 */
namespace PellaTra.Interfaces
{
    public interface ISurveyControlDestroyPhoto
    {
        void DeletePhoto();
    }
}
