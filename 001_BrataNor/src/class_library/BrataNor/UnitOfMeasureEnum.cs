namespace BrataNor
{
    /// <summary>
    /// Unit of measurement for a response.
    /// </summary>
    public enum UnitOfMeasureEnum
    {
        /// <summary>
        /// Kilometres
        /// </summary>
        Km,

        /// <summary>
        /// Miles
        /// </summary>
        Miles
    }
}
