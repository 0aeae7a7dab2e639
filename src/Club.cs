/*
 * Lists selectable clubs with implicit values, from Unknown at 0 to Wedge64 at 44. Hybrid1 through
 * Hybrid9 take 20 to 28 and Wood6 follows at 29, so inserting a member renumbers every later one.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A compatible golf club.
    /// </summary>
    public enum Club
    {
        Unknown,
        Driver,
        Wood2,
        Wood3,
        Wood4,
        Wood5,
        Iron1,
        Iron2,
        Iron3,
        Iron4,
        Iron5,
        Iron6,
        Iron7,
        Iron8,
        Iron9,
        PitchingWedge,
        SandWedge,
        LobWedge,
        Putter,
        Hybrid,
        Hybrid1,
        Hybrid2,
        Hybrid3,
        Hybrid4,
        Hybrid5,
        Hybrid6,
        Hybrid7,
        Hybrid8,
        Hybrid9,
        Wood6,
        Wood7,
        Wood8,
        Wood9,
        ApproachWedge,
        GapWedge,
        Wedge46,
        Wedge48,
        Wedge50,
        Wedge52,
        Wedge54,
        Wedge56,
        Wedge58,
        Wedge60,
        Wedge62,
        Wedge64
    }
}
