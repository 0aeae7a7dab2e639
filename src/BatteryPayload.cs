/*
 * The lowercase names match the wire keys level, charging and status.
 */
namespace EltaZa.LaunchMonitor
{
    internal class BatteryPayload
    {
        public int level { get; set; }
        public bool charging { get; set; }
        public BatteryStatus status { get; set; }
    }
}
