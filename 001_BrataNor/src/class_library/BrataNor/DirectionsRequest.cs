using Android.Gms.Maps.Model;

namespace BrataNor
{
    /// <summary>
    /// Get directions from Googles DirectionsAPI
    /// </summary>
    public class DirectionsRequest
    {
        /// <summary>
        /// Unit of Measurement (Miles or KM)
        /// </summary>
        public UnitOfMeasureEnum UnitOfMeasure { get; set; }

        /// <summary>
        /// Lat/Lng where you want the directions to start
        /// NOTE: Address can be used to request directions from google however Google may amend the address so
        /// we use lat/lng instead to guarantee reliable results.
        /// </summary>
        public LatLng LatLngFrom { get; set; }

        /// <summary>
        /// The lat/lng where the directions should end
        /// NOTE: Address can be used to request directions from google however Google may amend the address so
        /// we use lat/lng instead to guarantee reliable results.
        /// </summary>
        public LatLng LatLngTo { get; set; }
    }
}
