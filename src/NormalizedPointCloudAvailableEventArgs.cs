/*
 * Event data naming the shot that a normalized point cloud belongs to.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class NormalizedPointCloudAvailableEventArgs : EventArgs
    {
        public string ShotId { get; set; }
    }
}
