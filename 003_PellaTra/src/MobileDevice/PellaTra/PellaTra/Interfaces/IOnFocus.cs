/*
 * Single-method contract for a parameterless OnFocus.
 */
namespace PellaTra.Interfaces
{
    public interface IOnFocus
    {
        void OnFocus();
    }
}
