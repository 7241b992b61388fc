/*
 * Supplies a fixed two-tab pager, map display then directions, and pushes a directions result to
 * the built fragments that can take it.
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using BrataNor;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class MapFragmentAdapter : FragmentAdapterBase
    {
        /// <summary>
        /// Private to this class, so it does not share a lock with the base adapter's private
        /// Locker.
        /// </summary>
        private readonly object Locker = new object();

        public MapFragmentAdapter(FragmentManager fragmentManager) : base(fragmentManager)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>
            {
                new FragmentDef(Resource.String.fragment_title_main_visit_maps, typeof(MapDisplayFragment)),
                new FragmentDef(Resource.String.fragment_title_main_visit_directions, typeof(MapDirectionsFragment))
            };

            FragmentDefs = list;
        }

        public void FragmentSetDirections(DirectionsResponse directions)
        {
            lock (Locker)
            {
                for (int i = 0; i < FragmentDefs.Count; i++)
                {
                    FragmentDef Def = FragmentDefs[i % FragmentDefs.Count];

                    // Only fragments with a view that implement IMappingCallback receive the
                    // directions; pages not yet built miss this call.
                    if (Def != null && Def.Instance != null && Def.Instance.View != null && Def.Instance is IMappingCallback)
                    {
                        ((IMappingCallback)Def.Instance).SetDirections(directions);
                    }
                }
            }

            System.GC.Collect();
        }
    }
}
