using BrataNor.Models;

namespace BrataNor
{
    /// <summary>
    /// Contains the information returned from the Google API call
    /// </summary>
    public class DirectionsResponse
    {
        protected internal DirectionsResponse()
        {
        }

        protected internal DirectionsResponse(GoogleResultEnum Result)
        {
            this.Result = Result;
        }

        protected internal DirectionsResponse(GoogleResultEnum Result, string ErrorText)
        {
            this.Result = Result;
            this.ErrorText = ErrorText;
        }

        /// <summary>
        /// The result of the request
        /// </summary>
        public GoogleResultEnum Result { get; protected internal set; }

        /// <summary>
        /// A description of the error if Result != OK
        /// </summary>
        public string ErrorText { get; protected internal set; }

        /// <summary>
        /// Total distance between start and end points
        /// </summary>
        public double Distance { get; protected internal set; }

        /// <summary>
        /// Unit of measurement for the total distance;
        /// </summary>
        public UnitOfMeasureEnum UnitOfMeasure { get; protected internal set; }

        /// <summary>
        /// Total travel time between start and end points in minutes
        /// </summary>
        public double TravelTime { get; protected internal set; }

        /// <summary>
        /// Gets the Directions Results from the Directions API
        /// </summary>
        public DirectionsResult ResultDirections { get; protected internal set; }
    }
}
