/*
 * Public battery reading: charge level, whether it is charging, and status.
 */
namespace EltaZa.LaunchMonitor
{
    public class BatteryState
    {
        public int Level { get; set; }
        public bool IsCharging { get; set; }
        public BatteryStatus Status { get; set; }
    }
}
