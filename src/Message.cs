namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A wire message; the messages that carry a payload derive from it.
    /// </summary>
    internal class Message
    {
        public MessageType messageType { get; set; }
    }
}
