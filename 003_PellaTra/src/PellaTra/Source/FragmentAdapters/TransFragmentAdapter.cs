/*
 * Builds the pages of a fragment adapter, one for each transaction input method switched on in the
 * application settings, and hands them to the base class as its fragment definitions. The order of
 * the checks sets the order of the pages.
 */
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using PellaTra.Logic;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class TransFragmentAdapter : NfcFragmentAdapterBase
    {
        public TransFragmentAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>();

            if (AlleriaApplication.EnableQrCode)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_trans_scan, typeof(TransScanFragment)));
            }

            if (AlleriaApplication.EnableCodebox)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_trans_codebox, typeof(TransCodeboxFragment)));
            }

            if (AlleriaApplication.EnableTelephone)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_trans_callerid, typeof(TransCallerIDFragment)));
            }

            if (AlleriaApplication.EnableManual)
            {
                list.Add(new FragmentDef(Resource.String.fragment_title_trans_mte, typeof(TransMTEFragment)));
            }

            if (AlleriaApplication.EnableNfc)
            {
                // GetDefaultAdapter returns null on devices without NFC hardware, so the NFC page
                // needs both a present adapter and NFC switched on when the adapter is built.
                NfcAdapter nfcAdapter = NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
                if (nfcAdapter is not null && nfcAdapter.IsEnabled == true)
                {
                    list.Add(new FragmentDef(Resource.String.fragment_title_trans_nfc, typeof(TransNfcFragment)));
                }
            }

            if (AlleriaApplication.EnableSiteRef)
            {
                // Unlike the other pages, this title resource passes through
                // SharedLogic.ApplySiteFlavour before use.
                list.Add(new FragmentDef(SharedLogic.ApplySiteFlavour(Resource.String.fragment_title_trans_siteref), typeof(TransSiteRefFragment)));
            }

            // Assigned once, after all checks; if every flag is off the list is empty.
            FragmentDefs = list;
        }
    }
}
