/*
 * Wire message carrying location, altitude and the active flag as a SessionPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class SessionMessage : Message
    {
        public SessionPayload payload { get; set; }
    }
}
