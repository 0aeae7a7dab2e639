/*
 * Wire message whose payload type, StatusPayload, is nested inside SdkDevice.
 */
namespace EltaZa.LaunchMonitor
{
    internal class StatusMessage : Message
    {
        public SdkDevice.StatusPayload payload { get; set; }
    }
}
