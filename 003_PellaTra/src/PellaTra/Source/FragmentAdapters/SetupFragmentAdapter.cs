/*
 * Sets up a fixed three-tab setup pager in the order scan, register, device id; positions 0, 1 and
 * 2 map to those fragments and later positions wrap by modulo.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class SetupFragmentAdapter :FragmentAdapterBase
    {
        public SetupFragmentAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>
            {
                new FragmentDef(Resource.String.fragment_title_setup_scan, typeof(SetupScanFragment)),
                new FragmentDef(Resource.String.fragment_title_setup_register, typeof(SetupRegisterFragment)),
                new FragmentDef(Resource.String.fragment_title_setup_device_id, typeof(SetupDeviceIdFragment))
            };

            FragmentDefs = list;
        }
    }
}
