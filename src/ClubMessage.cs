/*
 * Wire message whose payload names a single club.
 */
namespace EltaZa.LaunchMonitor
{
    internal class ClubMessage : Message
    {
        public ClubPayload payload { get; set; }
    }
}
