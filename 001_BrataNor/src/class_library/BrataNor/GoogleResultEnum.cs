namespace BrataNor
{
    /// <summary>
    /// Results from a call to the Google API
    /// </summary>
    public enum GoogleResultEnum
    {
        /// <summary>
        /// Call was successful
        /// </summary>
        OK = 0,

        /// <summary>
        /// Address was not valid, it has been amended
        /// </summary>
        AddressModified = 1,

        /// <summary>
        /// Call was OK but no results where returned
        /// </summary>
        NotFound = 2,

        /// <summary>
        /// The request was OK but Google says there are two many results
        /// Usually a redirect is required
        /// </summary>
        TooManyResults = 3,

        /// <summary>
        /// There have been too many request from this IP address recently
        /// </summary>
        OverLimit = 4,

        /// <summary>
        /// The request was denied by Google
        /// </summary>
        RequestDenied = 5,

        /// <summary>
        /// If the result is Error an exception was raised while trying to retrieve the results
        /// </summary>
        Error = 6,
    }
}
