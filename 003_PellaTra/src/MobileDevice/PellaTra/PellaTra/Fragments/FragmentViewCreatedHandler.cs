/*
 * Delegate shaped like a standard .NET event handler, with sender and EventArgs.
 */
using System;

namespace PellaTra.Fragments
{
    public delegate void FragmentViewCreatedHandler(object sender, EventArgs e);
}
