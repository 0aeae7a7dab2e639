namespace EltaZa.LaunchMonitor
{

    /// <summary>
    /// A launch monitor location.
    /// </summary>
    public enum Location
    {
        /// <summary>
        /// Standard indoor hitting net location.
        /// </summary>
        Net,

        /// <summary>
        /// Standard indoor hitting screen location.
        /// </summary>
        Screen,

        /// <summary>
        /// Indoor simulator location.
        /// </summary>
        Simulator,

        /// <summary>
        /// Outdoor practice range location.
        /// </summary>
        OutdoorRange,

        /// <summary>
        /// Indoor practice range location.
        /// </summary>
        IndoorRange,

        /// <summary>
        /// Outdoor golf course location.
        /// </summary>
        Course
    }
}
