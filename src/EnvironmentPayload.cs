/*
 * Ambient conditions sent on the wire: temperature, atmospheric pressure, and a wind vector given
 * as three components.
 */
namespace EltaZa.LaunchMonitor
{
    internal class EnvironmentPayload
    {
        public double temperature { get; set; }
        public double atmosphericPressure { get; set; }
        public double windX { get; set; }
        public double windY { get; set; }
        public double windZ { get; set; }

        public EnvironmentPayload()
        {
        }

        /// <summary>
        /// Copies every field. All of them are doubles, so the new instance shares no state with
        /// its source.
        /// </summary>
        public EnvironmentPayload(EnvironmentPayload other)
        {
            temperature = other.temperature;
            atmosphericPressure = other.atmosphericPressure;
            windX = other.windX;
            windY = other.windY;
            windZ = other.windZ;
        }
    }
}
