/*
 * Event-handler delegate with the standard sender and EventArgs pair.
 */
using System;
using Android.Content;

namespace PellaTra.FragmentAdapters
{
    public delegate void FragmentReadyHandler(object sender, EventArgs e);
}
