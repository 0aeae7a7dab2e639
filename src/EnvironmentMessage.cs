/*
 * Wire message carrying temperature, pressure and wind as an EnvironmentPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class EnvironmentMessage : Message
    {
        public EnvironmentPayload payload { get; set; }
    }
}
