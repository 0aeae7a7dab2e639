namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device play mode.
    /// </summary>
    public enum PlayMode
    {
        /// <summary>
        /// Normal mode.
        /// </summary>
        Normal,

        /// <summary>
        /// Normal chipping mode.
        /// </summary>
        NormalChipping,

        /// <summary>
        /// Game play mode.
        /// </summary>
        Game,

        /// <summary>
        /// Game play chipping mode.
        /// </summary>
        GameChipping 
    }
}
