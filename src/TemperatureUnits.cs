/*
 * Temperature units; Fahrenheit is zero, so it is the default.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device temperature unit.
    /// </summary>
    public enum TemperatureUnits
    {
        Fahrenheit,

        Celcius
    }
}
