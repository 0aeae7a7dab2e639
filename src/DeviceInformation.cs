/*
 * Public copy of the device's identity: firmware, hardware revision, serial, model, software and
 * radar versions. Each stays null until set.
 */
namespace EltaZa.LaunchMonitor
{
    public class DeviceInformation
    {
        public string FirmwareVersion { get; set; }
        public string HardwareRevision { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string SoftwareVersion { get; set; }
        public string RadarVersion { get; set; }
    }
}
