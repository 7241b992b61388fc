using Android.Views;
using PellaTra.ViewHolders;

namespace PellaTra.Extensions
{
    public static class HolderExtensions
    {
        public static THolder GetHolder<THolder>(this View view, bool holderExists) where THolder : GenericHolder, new()
        {
            THolder Holder;

            if (holderExists)
            {
                Holder = view.Tag as THolder;
            }
            else
            {
                // Build the holder
                Holder = new THolder();
                Holder.Build(view);

                // Assign the holder to the tag of the results row
                view.Tag = Holder;
            }

            return Holder;
        }
    }
}
