/*
 * One point: its integer Offset and X, Y and Z coordinates as doubles.
 */
namespace EltaZa.LaunchMonitor
{
    public class PointCloudPoint
    {
        public int Offset { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
