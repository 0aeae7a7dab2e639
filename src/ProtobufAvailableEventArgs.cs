/*
 * Event data naming the shot that protobuf data is available for.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class ProtobufAvailableEventArgs : EventArgs
    {
        public string ShotId { get; set; }
    }
}
