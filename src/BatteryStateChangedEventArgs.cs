/*
 * Event data holding the BatteryState that a battery change reports.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class BatteryStateChangedEventArgs : EventArgs
    {
        public BatteryState BatteryState { get; set; }
    }
}
