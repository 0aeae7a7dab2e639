/*
 * Holds one string under the wire key test.
 */
namespace EltaZa.LaunchMonitor
{
    internal class TestPayload
    {
        public string test { get; set; }
    }
}
