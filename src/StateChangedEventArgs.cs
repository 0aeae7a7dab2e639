/*
 * Event data carrying the device's new State.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class StateChangedEventArgs : EventArgs
    {
        public State State { get; set; }
    }
}
