/*
 * Checks two parts of the SDK: Initialize and discovery. Initialize signs in with an account and
 * key and fills Authorization with the claims of the account's groups; a wrong key throws
 * NotAuthorizedException and leaves the claims empty. FindDevicesAsync and FindDeviceAsync return
 * the advertised devices, or null for an unknown id. The devices are marked UsbConnected once the
 * USB discovery address is set.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    public class SignInAndDiscoveryTests
    {
        [Fact]
        public async Task InitializeGivesTheClaimsOfTheAccountsGroups()
        {
            var provider = new SdkProvider();

            await provider.Initialize("video-only", "video-only-key");

            Assert.True(provider.Authorization.IsAuthorized);
            // The video-only account grants device and video access but not point clouds or BLE
            // settings.
            Assert.Equal(true, provider.Authorization.Claims["AllowDeviceAccess"]);
            Assert.Equal(false, provider.Authorization.Claims["AllowPointCloudAccess"]);
            Assert.Equal(true, provider.Authorization.Claims["AllowShotVideoAccess"]);
            Assert.Equal(false, provider.Authorization.Claims["AllowSetBLEConnectionsAccess"]);
        }

        [Fact]
        public async Task InitializeWithAWrongKeyThrowsAndKeepsTheEmptyClaims()
        {
            var provider = new SdkProvider();

            await Assert.ThrowsAsync<NotAuthorizedException>(() => provider.Initialize("all-groups", "wrong-key"));

            Assert.Empty(provider.Authorization.Claims);
        }

        [Fact]
        public async Task FindDevicesAsyncReturnsEachAdvertisedDeviceButLinux()
        {
            var devices = await new SdkProvider().FindDevicesAsync();

            // Sorted because discovery order is not fixed.
            Assert.Equal(new[] { "fsg_1234", "fsg_5678" }, devices.Select(d => d.Id).OrderBy(id => id));
        }

        [Fact]
        public async Task FindDeviceAsyncReturnsTheNamedDeviceOrNull()
        {
            var provider = new SdkProvider();

            Assert.Equal("fsg_5678", (await provider.FindDeviceAsync("fsg_5678")).Id);
            Assert.Null(await provider.FindDeviceAsync("fsg_9999"));
        }

        [Fact]
        public async Task DevicesFoundAtTheUsbDiscoveryIpAreUsbConnected()
        {
            var provider = new SdkProvider();
            // Before the USB discovery address is set, no found device counts as USB-connected.
            Assert.Equal(new[] { false, false }, (await provider.FindDevicesAsync()).Select(d => d.UsbConnected));

            provider.SetUsbDiscoveryIp("127.0.0.1");

            Assert.Equal(new[] { true, true }, (await provider.FindDevicesAsync()).Select(d => d.UsbConnected));
        }
    }
}
