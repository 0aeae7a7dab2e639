/*
 * Event data naming a shot; the example passes this ShotId to GetShotVideo.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class VideoAvailableEventArgs : EventArgs
    {
        public string ShotId { get; set; }
    }
}
