/*
 * Wire message carrying heartbeat text and settings as a HeartbeatPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class HeartbeatMessage : Message
    {
        public HeartbeatPayload payload { get; set; }
    }
}
