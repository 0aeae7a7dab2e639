/*
 * Exception whose message is always the fixed connect-failure text, with no inner exception.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class ConnectionException : Exception
    {
        public ConnectionException() : base("Could not connect to launch monitor")
        {
        }
    }
}
