/*
 * Describes one pager page: its title, the fragment type to create, an optional parameter for that
 * fragment, and a slot for the created fragment instance. The int constructor resolves the title
 * from a string resource at construction time.
 */
using PellaTra.Fragments;
using System;

namespace PellaTra.FragmentAdapters
{
    public class FragmentDef
    {
        public string Title { get; set; }
        public Type Type { get; set; }
        public FragmentBase Instance { get; set; }
        public object Parameter { get; set; }

        public FragmentDef(int titleId, Type type)
        {
            Title = Android.App.Application.Context.GetText(titleId);
            Type = type;
        }

        public FragmentDef(string title, Type type)
        {
            Title = title;
            Type = type;
        }

        public FragmentDef(string title, Type type, object parameter)
        {
            Title = title;
            Type = type;
            Parameter = parameter;
        }
    }
}
