/*
 * Wire message carrying shot data in a ShotPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class ShotMessage : Message
    {
        public ShotPayload payload { get; set; }
    }
}
