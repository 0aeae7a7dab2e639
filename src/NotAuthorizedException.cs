/*
 * Exception with a caller-given message. Authentication throws it when sign-in answers 401.
 */
using System;

namespace EltaZa.LaunchMonitor
{
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException(string message) : base(message)
        {
        }
    }
}
