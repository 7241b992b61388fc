/*
 * Adds an NFC-tag broadcast on top of the base adapter; its constructor leaves FragmentDefs as the
 * base's empty list, so it shows no tabs until FragmentDefs is assigned.
 */
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class NfcFragmentAdapterBase : FragmentAdapterBase
    {
        private readonly object Locker = new object();

        public NfcFragmentAdapterBase(FragmentManager fragmentManager) : base(fragmentManager)
        {
        }

        public void FragmentOnNfcTag(ScannedNfcTagData alleriaNfcTag)
        {
            lock (Locker)
            {
                for (int i = 0; i < FragmentDefs.Count; i++)
                {
                    FragmentDef Def = FragmentDefs[i % FragmentDefs.Count];

                    // Delivers the tag only to built fragments with a view that implement
                    // IFragmentNfcCallback; unlike the base broadcasts, no GC.Collect follows.
                    if (Def != null && Def.Instance != null && Def.Instance.View != null && Def.Instance is IFragmentNfcCallback)
                    {
                        ((IFragmentNfcCallback)Def.Instance).NfcTag(alleriaNfcTag);
                    }
                }
            }
        }
    }



}
