/*
 * Wire message carrying the device's whole settings as a ConfigPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class ConfigMessage : Message
    {
        public ConfigPayload payload { get; set; }
    }
}
