namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device state.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Device has disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Device has connected.
        /// Wait until state is Ready to take a shot.
        /// </summary>
        Connected,

        /// <summary>
        /// Connected but not ready to take a shot.
        /// </summary>
        NotReady,

        /// <summary>
        /// Armed but hmt sensor does not see the ball in the tee.
        /// Waiting for the ball at this point.
        /// </summary>
        WaitingForArm,

        /// <summary>
        /// Connected, ready for shot.
        /// </summary>
        Ready,

        /// <summary>
        /// HMT sensor sees ball in the tee .
        /// The device can arm and take a shot from this state.
        /// At this point the device can be placed in tee, arm, then hit.
        /// </summary>
        ReadyBallFound,

        /// <summary>
        /// Ball has been hit and is currently on flight.
        /// </summary>
        BallInFlight,

        /// <summary>
        /// Launch data is ready.
        /// </summary>
        LaunchDataReady,

        /// <summary>
        /// Flight data is ready.
        /// </summary>
        FlightDataReady,

        /// <summary>
        /// Normalized data is ready.
        /// </summary>
        NormalizedDataReady
    }
}
