/*
 * Wire message carrying a CommandPayload of play mode and power settings.
 */
namespace EltaZa.LaunchMonitor
{
    internal class CommandMessage : Message
    {
        public CommandPayload payload { get; set; }
    }
}
