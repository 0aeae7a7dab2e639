/*
 * Wire message whose payload holds the battery level, charging flag and status.
 */
namespace EltaZa.LaunchMonitor
{
    internal class BatteryMessage : Message
    {
        public BatteryPayload payload { get; set; }
    }
}
