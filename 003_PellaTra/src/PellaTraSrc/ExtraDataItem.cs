/*
 * Holds a TimeXDef fixed at construction, plus a control type and up to two Android views that can
 * be set later.
 */
using Android.Views;
using PellaTra.Db;

namespace PellaTra
{
    internal class ExtraDataItem
    {
        public ExtraDataItem(TimeXDef TimeXDef)
        {
            this.TimeXDef = TimeXDef;
        }

        public ExtraDataControlTypeEnum ExtraDataControlType { get; set; }
        public TimeXDef TimeXDef { get; private set; }
        public View PrimaryView { get; set; }
        public View SecondaryView { get; set; }
    }
}
