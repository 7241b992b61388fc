/*
 * GenericHolder is the base for row holders that find their child views in Build from an inflated
 * row view. GroupHeaderViewHolder keeps only the header TextView.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Android.Graphics;

namespace PellaTra.ViewHolders
{
    public abstract class GenericHolder : Java.Lang.Object
    {
        public abstract void Build(View view);
    }
 
    public class GroupHeaderViewHolder : GenericHolder
    {
        public TextView Text { get; private set; }
 
        public override void Build(View view)
        {
          Text = view.FindViewById<TextView>(Resource.Id.exp_list_header);
        }
    }
}
