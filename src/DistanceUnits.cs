namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device distance unit.
    /// </summary>
    public enum DistanceUnits
    {
        /// <summary>
        /// Distance is in feet.
        /// </summary>
        Feet,

        /// <summary>
        /// Distance is in meters.
        /// </summary>
        Meters,

        /// <summary>
        /// Distance is in yards.
        /// </summary>
        Yards
    }
}
