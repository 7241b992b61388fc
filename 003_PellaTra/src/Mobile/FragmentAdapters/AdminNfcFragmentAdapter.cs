/*
 * Supplies the admin NFC screen's tabs: a read tab and a write tab, each defined by a string
 * resource title and the fragment type to show.
 */
using Android.Runtime;
using PellaTra.Fragments;

namespace PellaTra.FragmentAdapters
{
    public class AdminNfcFragmentAdapter : NfcFragmentAdapterBase
    {
        public AdminNfcFragmentAdapter(AndroidX.Fragment.App.FragmentManager Fm) : base(Fm)
        {
            FragmentDefs = new JavaList<FragmentDef>()
            {
                new FragmentDef(Resource.String.actadminnfc_tabread, typeof(AdminNfcReadFragment)),
                new FragmentDef(Resource.String.actadminnfc_tabwrite, typeof(AdminNfcWriteFragment)){ }
            };
        }

    }
}
