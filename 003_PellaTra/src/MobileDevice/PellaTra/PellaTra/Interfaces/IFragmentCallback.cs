/*
 * Contract pairing parameterless OnFocus and OnBlur methods.
 */
namespace PellaTra.Interfaces
{
    public interface IFragmentCallback
    {
        void OnFocus();
        void OnBlur();
    }
}
