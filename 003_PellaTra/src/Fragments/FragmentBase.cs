/*
 * Base class for the app's fragments. It turns on the options menu, raises FragmentViewCreated
 * once the view exists, carries an untyped Parameter set by whoever creates it, and offers
 * back-press hooks that return true unless a subclass overrides them.
 */
using Android.OS;
using Android.Views;
using PellaTra.Interfaces;
using System;

namespace PellaTra.Fragments
{
    public class FragmentBase : AndroidX.Fragment.App.Fragment, IBackButtonCallback
    {
        public event FragmentViewCreatedHandler FragmentViewCreated;

        public object Parameter { get; set; }

        public FragmentBase()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetHasOptionsMenu(true);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The event is raised after base.OnViewCreated, so handlers can already find the new
            // view's children.
            FragmentViewCreated?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool OnShortBackPress()
        {
            return true;
        }

        public virtual bool OnLongBackPress(bool isFirstFragment)
        {
            return true;
        }
    }
}
