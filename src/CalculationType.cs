namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// The calculation type for a shot data.
    /// </summary>
    public enum CalculationType
    {
        /// <summary>
        /// A measured data point.
        /// </summary>
        Measured,

        /// <summary>
        /// A predicted data point.
        /// </summary>
        Predicted
    }
}
