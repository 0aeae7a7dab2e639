/*
 * Covers the connection lifecycle of an IDevice against StandIn. Connecting over each transport
 * must end Ready with the device's information, battery and settings. Connecting without sign-in,
 * or by direct IP on a device made by UseDevice, must fail. Further tests cover state events,
 * power state, the BLE setting tied to an account group, recovery after a dropped socket, and the
 * heartbeat settings. The tests share one sign-in for the process and one device state, so some
 * restore what they change, such as the heartbeat answer in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    public class ConnectionTests
    {
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public async Task ConnectEndsReadyWithTheDevicesInformationBatteryAndSettings(bool usb, bool directIp)
        {
            // The device is found through discovery rather than made by UseDevice, because a
            // direct IP connect fails on a device made by UseDevice, as a later test checks.
            var provider = await StandIn.SignedIn("all-groups");
            provider.SetUsbDiscoveryIp("127.0.0.1");
            var device = await provider.FindDeviceAsync("fsg_1234");
            var batteryEvents = new List<BatteryState>();
            device.BatteryStateChanged += (sender, e) => batteryEvents.Add(e.BatteryState);
            var onDevice = await StandIn.Device();

            await device.Connect(usb, directIp);
            // Waits for the first battery event; the assertions below then require that event to
            // carry the very object BatteryState returns.
            await StandIn.Until(() => batteryEvents.Count == 1);

            Assert.Equal(State.Ready, device.State);
            Assert.Equal("SN-0042", device.DeviceInformation.SerialNumber);
            Assert.Equal("4.2.1", device.DeviceInformation.FirmwareVersion);
            Assert.Equal(87, device.BatteryState.Level);
            Assert.True(device.BatteryState.IsCharging);
            Assert.Same(device.BatteryState, batteryEvents[0]);
            // Settings may arrive after Ready, so the club is polled until it matches the device
            // JSON read before connecting.
            await StandIn.Until(() => device.GetConfiguration(ConfigurationId.Club).Result.ToString() == (string)onDevice["club"]);
            Assert.Equal((string)onDevice["config"]["distanceUnits"], (await device.GetConfiguration(ConfigurationId.DistanceUnits)).ToString());
            await device.Disconnect();

            if (usb || directIp)
            {
                // The device's own certificate is taken on its address alone, by one callback however often it connects
                var accept = ServicePointManager.ServerCertificateValidationCallback;
                // The Theory connects several times in one process, and each connect must not add
                // another callback to the process-wide ServicePointManager.
                Assert.Single(accept.GetInvocationList());
                // A name-mismatch error is accepted for the device's address and refused for any
                // other host.
                Assert.True(accept(WebRequest.CreateHttp("https://127.0.0.1/"), null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
                Assert.False(accept(WebRequest.CreateHttp("https://launch-api.example/"), null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
            }
        }

        [Fact]
        public async Task ConnectWithoutSigningInThrowsConnectionException()
        {
            // The sign-in lasts for the process, so this loads the SDK afresh, as a program that
            // has not signed in has it.
            var sdk = new AssemblyLoadContext("not signed in").LoadFromAssemblyPath(typeof(SdkProvider).Assembly.Location);
            // Everything is reached by reflection, because the types in the fresh load context are
            // distinct from those the test was compiled against.
            var provider = Activator.CreateInstance(sdk.GetType("EltaZa.LaunchMonitor.SdkProvider"));
            var device = provider.GetType().GetMethod("UseDevice").Invoke(provider, new object[] { "fsg_1234" });
            var connect = sdk.GetType("EltaZa.LaunchMonitor.IDevice").GetMethod("Connect");

            var thrown = await Assert.ThrowsAnyAsync<Exception>(() => (Task)connect.Invoke(device, new object[] { false, false }));

            // Compared by name, because the exception type comes from the other load context and
            // would not match typeof(ConnectionException).
            Assert.Equal("EltaZa.LaunchMonitor.ConnectionException", thrown.GetType().FullName);
        }

        [Fact]
        public async Task DirectIpConnectionOfADeviceMadeByUseDeviceThrows()
        {
            var device = (await StandIn.SignedIn("all-groups")).UseDevice("fsg_1234");

            await Assert.ThrowsAsync<Exception>(() => device.Connect(useDirectIPConnection: true));
            // The failed connect leaves the device in Disconnected.
            Assert.Equal(State.Disconnected, device.State);
        }

        [Fact]
        public async Task StateFollowsConnectAndDisconnectEndsTheSessionAndPlayMode()
        {
            var device = (await StandIn.SignedIn("all-groups")).UseDevice("fsg_1234");
            var states = new List<State>();
            device.StateChangedEvent += (sender, e) => states.Add(e.State);
            // Reads the state the device reports for itself, which is expected as the second state
            // event.
            var deviceState = Enum.Parse<State>((string)(await StandIn.Device())["state"]);

            await device.Connect();
            await StandIn.Until(() => states.Count == 2);
            await device.SetConfiguration(ConfigurationId.PlayMode, PlayMode.Game);
            await StandIn.UntilDevice(d => (string)d["command"]["playMode"] == "Game");
            await device.Disconnect();

            // Connect raises Connected and then the device's own state; Disconnect adds
            // Disconnected.
            Assert.Equal(new[] { State.Connected, deviceState, State.Disconnected }, states);
            // Disconnecting resets play mode to Normal and ends the session on the device.
            await StandIn.UntilDevice(d => (string)d["command"]["playMode"] == "Normal" && (bool)d["session"]["active"] == false);
        }

        [Fact]
        public async Task PowerStateReachesTheDeviceAndTheStateFollows()
        {
            var device = await StandIn.Connected();

            await device.SetPowerState(PowerState.Sleep);
            // Sleep moves the device to NotReady, and Active later brings it back to Ready.
            await StandIn.Until(() => device.State == State.NotReady);
            Assert.Equal("Sleep", (string)(await StandIn.Device())["command"]["powerState"]);

            await device.SetPowerState(PowerState.Active);
            await StandIn.Until(() => device.State == State.Ready);
            Assert.Equal("Active", (string)(await StandIn.Device())["command"]["powerState"]);
            await device.Disconnect();
        }

        [Fact]
        public async Task AllowBleConnectionsNeedsTheExclusiveClientGroup()
        {
            var device = await StandIn.Connected("all-groups");
            await device.SetAllowBLEConnections(false);
            await StandIn.UntilDevice(d => (bool?)d["command"]["bleEnabled"] == false);
            await device.SetAllowBLEConnections(true);
            await StandIn.UntilDevice(d => (bool?)d["command"]["bleEnabled"] == true);
            await device.Disconnect();

            // An account without the exclusive group gets NotAuthorizedException, and the device
            // keeps bleEnabled true from the first half of the test.
            var refused = await StandIn.Connected("streaming-only");
            await Assert.ThrowsAsync<NotAuthorizedException>(() => refused.SetAllowBLEConnections(false));
            await refused.Disconnect();
            Assert.True((bool)(await StandIn.Device())["command"]["bleEnabled"]);
        }

        [Fact]
        public async Task ADroppedConnectionEndsDisconnectedAndConnectsAgain()
        {
            // The heartbeat, which would find the loss too, waits longer than the test
            var device = (await StandIn.SignedIn("all-groups")).UseDevice("fsg_1234");
            device.SetHeartbeatInterval(60000);
            await device.Connect();
            await StandIn.Until(() => device.State == State.Ready);

            // Asks StandIn to drop the device socket so the SDK must notice the loss without a
            // Disconnect call.
            await StandIn.Post("/stub/drop", "{}");
            await StandIn.Until(() => device.State == State.Disconnected);

            await device.Connect();
            await StandIn.Until(() => device.State == State.Ready);
            await device.Disconnect();
        }

        [Fact]
        public async Task HeartbeatTakesTheCallersSettingsAndDropsAnUnansweredConnection()
        {
            var device = (await StandIn.SignedIn("all-groups")).UseDevice("fsg_1234");
            device.SetHeartbeatInterval(1000);
            device.SetHeartbeatLimit(2);

            await device.Connect();
            // The interval and limit set before Connect must have reached the device.
            await StandIn.UntilDevice(d => (int)d["heartbeatInterval"] == 1000 && (int)d["heartbeatLimit"] == 2);
            Assert.NotEqual(State.Disconnected, device.State);

            // Stops heartbeat answers. With a 1000 ms interval and a limit of 2, the drop should
            // show within the roughly five seconds Until waits.
            await StandIn.Post("/stub/heartbeat", "{\"answer\":false}");
            try
            {
                await StandIn.Until(() => device.State == State.Disconnected);
            }
            finally
            {
                // Turns answering back on even if the wait fails, so later tests are not dropped.
                await StandIn.Post("/stub/heartbeat", "{\"answer\":true}");
            }
        }
    }
}
