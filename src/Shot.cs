/*
 * Public record of one shot: its id, the device that took it, when it was taken, and fifteen
 * measured values. Each value has a nullable companion named after it with CalculationType
 * appended, for example BallSpeed and BallSpeedCalculationType.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// One shot's measurements; a data point the device did not report stays null.
    /// </summary>
    public class Shot
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Timestamp is the only non-nullable field, so if nothing sets it, it holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public double? AttackAngle { get; set; }
        public double? BallSpeed { get; set; }
        public double? ClubPath { get; set; }
        public double? ClubSpeed { get; set; }
        public double? FaceAngle { get; set; }
        public double? HorizontalLaunchAngle { get; set; }
        public double? SmashFactor { get; set; }
        public double? VerticalLaunchAngle { get; set; }
        public double? Apex { get; set; }
        public double? CarryDistance { get; set; }
        public double? Side { get; set; }
        public double? SideTotal { get; set; }
        public double? SpinAxis { get; set; }
        public double? SpinRate { get; set; }
        public double? TotalDistance { get; set; }
        /// <summary>
        /// Each CalculationType property is separate from its value, so either one can be null
        /// while the other is set.
        /// </summary>
        public CalculationType? AttackAngleCalculationType { get; set; }
        public CalculationType? BallSpeedCalculationType { get; set; }
        public CalculationType? ClubPathCalculationType { get; set; }
        public CalculationType? ClubSpeedCalculationType { get; set; }
        public CalculationType? FaceAngleCalculationType { get; set; }
        public CalculationType? HorizontalLaunchAngleCalculationType { get; set; }
        public CalculationType? SmashFactorCalculationType { get; set; }
        public CalculationType? VerticalLaunchAngleCalculationType { get; set; }
        public CalculationType? ApexCalculationType { get; set; }
        public CalculationType? CarryDistanceCalculationType { get; set; }
        public CalculationType? SideCalculationType { get; set; }
        public CalculationType? SideTotalCalculationType { get; set; }
        public CalculationType? SpinAxisCalculationType { get; set; }
        public CalculationType? SpinRateCalculationType { get; set; }
        public CalculationType? TotalDistanceCalculationType { get; set; }
    }
}
