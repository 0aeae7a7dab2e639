/*
 * Checks that UseDevice maps three accepted forms of a device id to the one normalized id, and
 * returns null for any other form.
 */
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    public class ProviderTests
    {
        [Theory]
        [InlineData("fsg_1234")]
        [InlineData("fsg1234")]
        [InlineData("fs1234")]
        public void UseDeviceNormalizesEachIdForm(string identifier)
        {
            Assert.Equal("fsg_1234", new SdkProvider().UseDevice(identifier).Id);
        }

        [Fact]
        public void UseDeviceRefusesAnotherForm()
        {
            Assert.Null(new SdkProvider().UseDevice("lm1234"));
        }
    }
}
