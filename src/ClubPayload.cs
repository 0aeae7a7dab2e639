/*
 * Holds the single club field, under the wire key club.
 */
namespace EltaZa.LaunchMonitor
{
    internal class ClubPayload
    {
        public Club club { get; set; }
    }
}
