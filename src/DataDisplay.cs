namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A data display.
    /// </summary>
    public enum DataDisplay
    {
        /// <summary>
        /// Multi data points.
        /// </summary>
        MultiDataPoints,

        /// <summary>
        /// Single data point.
        /// </summary>
        SingleDataPoint
    }
}
