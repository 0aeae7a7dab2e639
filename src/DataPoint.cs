namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A data point type.
    /// </summary>
    public enum DataPoint
    {
        /// <summary>
        /// None. 
        /// </summary>
        None,

        /// <summary>
        /// Carry distance.
        /// </summary>
        CarryDistance,

        /// <summary>
        /// Total distance.
        /// </summary>
        TotalDistance,

        /// <summary>
        /// Launch angle.
        /// </summary>
        LaunchAngle,

        /// <summary>
        /// Spin rate.
        /// </summary>
        SpinRate,

        /// <summary>
        /// Spin axis.
        /// </summary>
        SpinAxis,

        /// <summary>
        /// Ball speed.
        /// </summary>
        BallSpeed,

        /// <summary>
        /// Club speed.
        /// </summary>
        ClubSpeed,

        /// <summary>
        /// Smash factor.
        /// </summary>
        SmashFactor,

        /// <summary>
        /// Club path.
        /// </summary>
        ClubPath,

        /// <summary>
        /// Face angle.
        /// </summary>
        FaceAngle,

        /// <summary>
        /// Face to path.
        /// </summary>
        FaceToPath,

        /// <summary>
        /// Attack angle.
        /// </summary>
        AttackAngle,

        /// <summary>
        /// Apex.
        /// </summary>
        Apex,

        /// <summary>
        /// Horizontal launch angle.
        /// </summary>
        HorizontalLaunchAngle,

        /// <summary>
        /// Side carry.
        /// </summary>
        SideCarry,

        /// <summary>
        /// Side total.
        /// </summary>
        SideTotal
    }
}
