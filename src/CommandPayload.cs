namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// powerState and bleEnabled stay null until SetPowerState or SetAllowBLEConnections sets
    /// them, so that another command never puts the device to sleep or turns its BLE off.
    /// </summary>
    internal class CommandPayload
    {
        public PlayMode playMode { get; set; }
        public bool dataPointsHidden { get; set; }
        public bool displayNormalizedData { get; set; }
        public PowerState? powerState { get; set; }
        public bool? bleEnabled { get; set; }

        public CommandPayload()
        {
        }

        public CommandPayload(CommandPayload other)
        {
            playMode = other.playMode;
            dataPointsHidden = other.dataPointsHidden;
            displayNormalizedData = other.displayNormalizedData;
            powerState = other.powerState;
            bleEnabled = other.bleEnabled;
        }
    }
}
