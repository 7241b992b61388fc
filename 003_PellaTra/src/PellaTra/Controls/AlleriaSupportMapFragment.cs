/*
 * Google Maps SupportMapFragment, used unchanged under this app's own type name.
 */
using Android.Gms.Maps;

namespace PellaTra.Controls
{
    public class AlleriaSupportMapFragment : SupportMapFragment
    {
    }
}
