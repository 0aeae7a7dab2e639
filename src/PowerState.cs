namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A power state.
    /// </summary>
    public enum PowerState
    {
        /// <summary>
        /// Hardware is in low power mode.
        /// </summary>
        Sleep,

        /// <summary>
        /// Hardware is activated.
        /// </summary>
        Active
    }
}
