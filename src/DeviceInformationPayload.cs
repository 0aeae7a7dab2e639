/*
 * The device's identity as the wire carries it, with lowercase JSON keys. DeviceInformation holds
 * the same six strings for callers.
 */
namespace EltaZa.LaunchMonitor
{
    internal class DeviceInformationPayload
    {
        public string firmwareVersion { get; set; }
        public string hardwareRevision { get; set; }
        public string serialNumber { get; set; }
        public string modelNumber { get; set; }
        public string softwareVersion { get; set; }
        public string radarVersion { get; set; }
    }
}
