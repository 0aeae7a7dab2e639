namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device elevation unit.
    /// </summary>
    public enum ElevationUnits
    {
        /// <summary>
        /// Elevation is in feet.
        /// </summary>
        Feet,

        /// <summary>
        /// Elevation is in meters.
        /// </summary>
        Meters
    }
}
