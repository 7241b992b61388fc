/*
 * Contract that receives one ScannedNfcTagData object per call.
 */
using PellaTra.Logic;

namespace PellaTra.Interfaces
{
    public interface IFragmentNfcCallback
    {
        void NfcTag(ScannedNfcTagData AlleriaNfcTag);
    }
}
