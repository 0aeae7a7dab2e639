/*
 * Event data naming a shot; the example passes this ShotId to GetPointCloud.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class PointCloudAvailableEventArgs : EventArgs
    {
        public string ShotId { get; set; }
    }
}
