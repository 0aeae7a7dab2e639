/*
 * Names which setting changed and gives its new value, typed only as object.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationId Id { get; set; }
        public object Value { get; set; }
    }
}
