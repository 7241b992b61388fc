/*
 * Keeps a person's last location fix, with the location and fix time as strings and accuracy as a
 * double.
 */
namespace Shared.Api
{
    public class LocationData
    {
        public long id { get; set; }
        public long peopleid { get; set; }
        public string lastlocation { get; set; }
        public string lastprovider { get; set; }
        public string lastfixat { get; set; }
        public double lastaccuracy { get; set; }
    }
}
