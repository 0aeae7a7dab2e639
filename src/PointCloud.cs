/*
 * A shot's points and timestamp, the timestamp kept as text. Points may be null.
 */
using System.Collections.Generic;

namespace EltaZa.LaunchMonitor
{
    public class PointCloud
    {
        public List<PointCloudPoint> Points { get; set; }
        public string Timestamp { get; set; }
    }
}
