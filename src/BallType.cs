/*
 * Ball types; Range is zero, so default(BallType) is Range.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A compatible ball type.
    /// </summary>
    public enum BallType
    {
        Range,
        Premium,
        TitleistRct
    }
}
