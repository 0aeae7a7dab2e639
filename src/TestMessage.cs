/*
 * Wire message carrying a TestPayload with one test string.
 */
namespace EltaZa.LaunchMonitor
{
    internal class TestMessage : Message
    {
        public TestPayload payload { get; set; }
    }
}
