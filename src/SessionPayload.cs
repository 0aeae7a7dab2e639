/*
 * Session settings on the wire: location, altitude and whether the session is active. The copy
 * constructor copies all three fields into a new instance.
 */
namespace EltaZa.LaunchMonitor
{
    internal class SessionPayload
    {
        public Location location { get; set; }
        public double altitude { get; set; }
        public bool active { get; set; }

        public SessionPayload()
        {
        }

        public SessionPayload(SessionPayload other)
        {
            location = other.location;
            altitude = other.altitude;
            active = other.active;
        }
    }
}
