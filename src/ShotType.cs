/*
 * Shot data stages; Launch is zero and the default.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A shot type.
    /// </summary>
    public enum ShotType
    {
        Launch,
        Flight,
        Normalized
    }
}
