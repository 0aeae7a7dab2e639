/*
 * Helpers the tests share. They cover HTTP calls to StandIn's control endpoints, sign-in with a
 * key made from the account name plus "-key", and a device that is connected and past the
 * Connected state. Until and UntilDevice poll every 50 ms up to 100 times, about five seconds, and
 * then assert. A condition that is never met therefore fails the test rather than hanging it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    /// <summary>
    /// The stand-in's controls (stubs/LaunchMonitor), its accounts, and waiting for what arrives
    /// over the device socket.
    /// </summary>
    internal static class StandIn
    {
        private static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("https://127.0.0.1") };

        internal static async Task<JsonNode> Device()
        {
            return JsonNode.Parse(await Http.GetStringAsync("/stub/device"));
        }

        internal static async Task<string> Post(string path, string json)
        {
            var response = await Http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        internal static async Task<SdkProvider> SignedIn(string account)
        {
            var provider = new SdkProvider();
            await provider.Initialize(account, account + "-key");
            return provider;
        }

        internal static async Task<IDevice> Connected(string account = "all-groups", bool usb = false)
        {
            var provider = await SignedIn(account);
            provider.SetUsbDiscoveryIp("127.0.0.1");
            var device = provider.UseDevice("fsg_1234");
            await device.Connect(usb);
            // Connect can return while the state is still Connected, so this waits until the
            // device's own state has replaced it.
            await Until(() => device.State != State.Connected);
            return device;
        }

        internal static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            // Checks once more after the loop, so a timeout fails as an assertion.
            Assert.True(condition());
        }

        internal static async Task UntilDevice(Func<JsonNode, bool> condition)
        {
            var device = await Device();

            for (var i = 0; i < 100 && !condition(device); i++)
            {
                await Task.Delay(50);
                // Fetches fresh device JSON each round, because each parsed node is a snapshot.
                device = await Device();
            }

            // The failure message carries the last device JSON.
            Assert.True(condition(device), device.ToJsonString());
        }
    }
}
