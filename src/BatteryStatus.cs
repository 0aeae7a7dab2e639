/*
 * Battery condition codes; StatusNormal is zero and thus the default.
 */
namespace EltaZa.LaunchMonitor
{
    public enum BatteryStatus
    {
        StatusNormal,
        LevelWarning,
        LevelError,
        ChargingWarning,
        ChargingError
    }
}
