/*
 * Always offers the scan tab, and adds an NFC tag tab only when the application-wide NFC switch is
 * on and the device has an NFC adapter that is currently enabled.
 */
using Android.Nfc;
using Android.Runtime;
using PellaTra.Fragments;

namespace PellaTra.FragmentAdapters
{
    public class BiotouchFragmentAdapter : NfcFragmentAdapterBase
    {
        public BiotouchFragmentAdapter(AndroidX.Fragment.App.FragmentManager fm) : base(fm)
        {
            FragmentDefs = new JavaList<FragmentDef>()
            {
                new FragmentDef(Resource.String.biotouch_scan, typeof(BiotouchScanFragment))
            };

            if (AlleriaApplication.EnableNfc)
            {
                NfcAdapter nfcAdapter = NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
                // GetDefaultAdapter returns null on devices without NFC hardware, so the null
                // check must come before IsEnabled.
                if (nfcAdapter != null && nfcAdapter.IsEnabled)
                {
                    FragmentDefs.Add(new FragmentDef(Resource.String.biotouch_nfctag, typeof(BiotouchNfcFragment)));
                }
            }
        }
    }
}
