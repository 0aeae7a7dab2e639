/*
 * Holds one shot's data for a device: a shot id, its ShotType stage, a timestamp and the device
 * id, then fifteen measurements, each with a matching calculation-type field. Every measurement
 * and calculation type is nullable, so a payload can carry only some of the data points.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    internal class ShotPayload
    {
        public string shotId { get; set; }
        public ShotType shotType { get; set; }
        public DateTime timestamp { get; set; }
        public string deviceId { get; set; }
        /// <summary>
        /// Measurements are nullable doubles, and no unit is recorded on them here; a null leaves
        /// that data point absent from this payload.
        /// </summary>
        public double? attackAngle { get; set; }
        public double? ballSpeed { get; set; }
        public double? clubPath { get; set; }
        public double? clubSpeed { get; set; }
        public double? faceAngle { get; set; }
        public double? horizontalLaunchAngle { get; set; }
        public double? smashFactor { get; set; }
        public double? verticalLaunchAngle { get; set; }
        public double? apex { get; set; }
        public double? carryDistance { get; set; }
        public double? side { get; set; }
        public double? sideTotal { get; set; }
        public double? spinAxis { get; set; }
        public double? spinRate { get; set; }
        public double? totalDistance { get; set; }
        /// <summary>
        /// Each of these pairs by name with a measurement above; for example, apexCalculationType
        /// says whether apex is Measured or Predicted. Keep the two lists in step when adding a
        /// data point.
        /// </summary>
        public CalculationType? attackAngleCalculationType { get; set; }
        public CalculationType? ballSpeedCalculationType { get; set; }
        public CalculationType? clubPathCalculationType { get; set; }
        public CalculationType? clubSpeedCalculationType { get; set; }
        public CalculationType? faceAngleCalculationType { get; set; }
        public CalculationType? horizontalLaunchAngleCalculationType { get; set; }
        public CalculationType? smashFactorCalculationType { get; set; }
        public CalculationType? verticalLaunchAngleCalculationType { get; set; }
        public CalculationType? apexCalculationType { get; set; }
        public CalculationType? carryDistanceCalculationType { get; set; }
        public CalculationType? sideCalculationType { get; set; }
        public CalculationType? sideTotalCalculationType { get; set; }
        public CalculationType? spinAxisCalculationType { get; set; }
        public CalculationType? spinRateCalculationType { get; set; }
        public CalculationType? totalDistanceCalculationType { get; set; }
    }
}
