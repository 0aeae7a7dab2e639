/*
 * Event data pairing a Shot with its ShotType.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class ShotEventArgs : EventArgs
    {
        public ShotType Type { get; set; }
        public Shot Shot { get; set; }
    }
}
