/*
 * Declares GetTitle, which returns a string for a position index.
 */
namespace PellaTra.Interfaces
{
    public interface ITitleProvider
    {
        string GetTitle(int Position);
    }
}
