/*
 * Heartbeat fields as on the wire: message text, on/off flag, interval and limit.
 */
namespace EltaZa.LaunchMonitor
{
    internal class HeartbeatPayload
    {
        public string heartbeatMessage { get; set; }
        public bool heartbeatEnabled { get; set; }
        public int heartbeatInterval { get; set; }
        public int heartbeatLimit { get; set; }
    }
}
