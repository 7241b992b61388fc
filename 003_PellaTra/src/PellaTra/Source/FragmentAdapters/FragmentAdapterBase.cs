/*
 * Drives a ViewPager from a list of FragmentDef entries: Count, titles and GetItem all read
 * FragmentDefs. GetItem builds a fresh fragment from each entry's type and stores it back in the
 * entry. The broadcast and focus methods later reach fragments through that stored Instance. Each
 * fragment's view-created event is re-raised as FragmentReady. Because GetItemPosition always
 * answers PositionNone, NotifyDataSetChanged rebuilds every page, which keeps the pager in step
 * with list changes.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using PellaTra.Tasks;
using Java.Lang;
using System;
using System.Linq;

namespace PellaTra.FragmentAdapters
{
    public class FragmentAdapterBase : FragmentPagerAdapter, ITitleProvider
    {
        /// <summary>
        /// Raised whenever a fragment built by GetItem reports its view created.
        /// </summary>
        public event FragmentReadyHandler FragmentReady;

        public JavaList<FragmentDef> FragmentDefs { get; protected set; }

        protected void OnFragmentReady(System.EventArgs e)
        {
            FragmentReady?.Invoke(this, e);
        }

        /// <summary>
        /// Guards FragmentDefs in DestroyItem, GetTitle, the broadcasts, focus handling and
        /// RemoveAllFragments; GetItem and Count read the list without it.
        /// </summary>
        private readonly object Locker = new object();

        public FragmentAdapterBase(FragmentManager fragmentManager) : base(fragmentManager)
        {
            FragmentDefs = new JavaList<FragmentDef>();
        }

        public override int Count
        {
            get
            {
                return FragmentDefs.Count;
            }
        }

        public int ViewCreatedCount
        {
            get
            {
                return FragmentDefs.Count(p => p.Instance != null && p.Instance.View != null);
            }
        }

        public override AndroidX.Fragment.App.Fragment GetItem(int position)
        {
            // Returns null rather than indexing into an empty list.
            if (FragmentDefs.Count == 0)
            {
                return null;
            }

            // The modulo wraps the position onto the list: with 3 entries, position 4 maps to
            // entry 1.
            FragmentDef Def = FragmentDefs[position % FragmentDefs.Count];
            // Def.Type must derive from FragmentBase and have a public parameterless constructor,
            // or the creation or cast throws; the new instance replaces any earlier one in the
            // entry.
            Def.Instance = (FragmentBase)Activator.CreateInstance(Def.Type);

            Def.Instance.FragmentViewCreated += new FragmentViewCreatedHandler(OnFragmentViewCreated);

            // Only a non-null Parameter is copied, so a null one leaves the fragment's own
            // default.
            if (Def.Parameter is object)
            {
                Def.Instance.Parameter = Def.Parameter;
            }

            return Def.Instance;
        }

        private void OnFragmentViewCreated(object sender, EventArgs e)
        {
            OnFragmentReady(e);
        }

        public override void DestroyItem(Android.Views.View p0, int p1, Java.Lang.Object p2)
        {
            lock (Locker)
            {
                base.DestroyItem(p0, p1, p2);
            }
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(GetTitle(position));
        }

        public override int GetItemPosition(Java.Lang.Object p0)
        {
            // PositionNone tells the pager that no existing page keeps its place, so each
            // NotifyDataSetChanged rebuilds every page through GetItem.
            return PositionNone;
        }

        public string GetTitle(int position)
        {
            lock (this.Locker)
            {
                if (FragmentDefs.Count == 0)
                {
                    return null;
                }

                return FragmentDefs[position % FragmentDefs.Count].Title;
            }
        }

        public void FragmentOnTaskStarted(TaskEnum taskEnum)
        {
            lock (Locker)
            {
                for (int i = 0; i < FragmentDefs.Count; i++)
                {
                    FragmentDef Def = FragmentDefs[i % FragmentDefs.Count];

                    // Skips entries not yet built or whose view is gone, and fragments that do not
                    // implement ITaskCallback.
                    if (Def != null && Def.Instance != null && Def.Instance.View != null && Def.Instance is ITaskCallback)
                    {
                        ((ITaskCallback)Def.Instance).TaskStarted(taskEnum);
                    }
                }
            }

            System.GC.Collect();
        }

        public void FragmentOnTaskCompleted(TaskEnum taskEnum, string result)
        {
            lock (Locker)
            {
                for (int i = 0; i < FragmentDefs.Count; i++)
                {
                    FragmentDef Def = FragmentDefs[i % FragmentDefs.Count];

                    if (Def != null && Def.Instance != null && Def.Instance.View != null && Def.Instance is ITaskCallback)
                    {
                        ((ITaskCallback)Def.Instance).TaskCompleted(taskEnum, result);
                    }
                }
            }

            System.GC.Collect();
        }

        public void FragmentHandleFocus(int state, int position)
        {
            lock (this.Locker)
            {
                // Idle means the pager has settled, so only the page at position gets OnFocus.
                // While dragging or settling, every built fragment gets OnBlur, including the one
                // about to gain focus.
                if (state == ViewPager.ScrollStateIdle)
                {
                    if (FragmentDefs.Count == 0)
                    {
                        return;
                    }

                    FragmentBase activeFragment = FragmentDefs[position % FragmentDefs.Count].Instance;

                    if (activeFragment == null)
                    {
                        return;
                    }

                    if (activeFragment is IFragmentCallback)
                    {
                        IFragmentCallback view = activeFragment as IFragmentCallback;

                        view.OnFocus();
                    }
                }
                else
                {
                    foreach (FragmentDef Def in FragmentDefs)
                    {
                        FragmentBase inactiveFragment = Def.Instance;

                        if (inactiveFragment != null)
                        {
                            if (inactiveFragment is IFragmentCallback)
                            {
                                IFragmentCallback view = inactiveFragment as IFragmentCallback;

                                view.OnBlur();
                            }
                        }
                    }
                }
            }

            System.GC.Collect();
        }

        public int GetFragmentPosByParam(long parameter)
        {
            // First throws when no entry's Parameter equals the value, so callers must pass one
            // that is present.
            return FragmentDefs.IndexOf(FragmentDefs.First(x => (long)x.Parameter == parameter));
        }

        public void RemoveAllFragments()
        {
            lock (this.Locker)
            {
                FragmentDefs.Clear();
                // Notifying inside the lock, together with PositionNone, makes the pager discard
                // every page.
                NotifyDataSetChanged();
            }

            System.GC.Collect();
        }
    }
}
