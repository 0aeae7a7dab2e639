/*
 * Wire message carrying the device's identity as a DeviceInformationPayload.
 */
namespace EltaZa.LaunchMonitor
{
    internal class DeviceInformationMessage : Message
    {
        public DeviceInformationPayload payload { get; set; }
    }
}
