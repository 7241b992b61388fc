/*
 * Single-method contract for a parameterless OnBlur.
 */
namespace PellaTra.Interfaces
{
    public interface IOnBlur
    {
        void OnBlur();
    }
}
