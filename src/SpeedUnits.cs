/*
 * Speed units; MPH is zero, so it is the default.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device speed unit.
    /// </summary>
    public enum SpeedUnits
    {
        MPH,

        KPH
    }
}
