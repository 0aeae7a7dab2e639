/*
 * Exercises SetConfiguration and GetConfiguration against the device state that StandIn exposes
 * over HTTP. One test walks a table with one setting per payload kind. For each row it sets the
 * value, then waits for three things: the device JSON shows the value, ConfigurationChangedEvent
 * names the id, and GetConfiguration reads the value back. A second connection then checks that
 * the values persisted. The other test checks that refused values leave the device JSON unchanged
 * to the byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public async Task EachPayloadFamilyReachesTheDeviceComesBackAndIsReadByASecondConnection()
        {
            var device = await StandIn.Connected();
            var changed = new List<ConfigurationId>();
            device.ConfigurationChangedEvent += (sender, e) => changed.Add(e.Id);
            var layout = new List<DataPoint> { DataPoint.SpinRate, DataPoint.Apex };
            // Picks whichever of the two clubs differs from the device's current one, so the
            // change is visible whatever an earlier run left; for example, a device holding
            // Wedge56 is set to Iron7.
            var club = (string)(await StandIn.Device())["club"] == "Wedge56" ? Club.Iron7 : Club.Wedge56;
            // Each row holds the id, the value to send, the path to that value in the device JSON,
            // and the expected JSON text with any quotes trimmed.
            var values = new (ConfigurationId Id, object Value, Func<JsonNode, JsonNode> OnDevice, string Expected)[]
            {
                (ConfigurationId.DistanceUnits, DistanceUnits.Meters, d => d["config"]["distanceUnits"], "Meters"),
                (ConfigurationId.ScreenLayout, layout, d => d["config"]["screenLayout"], "[\"SpinRate\",\"Apex\"]"),
                (ConfigurationId.Club, club, d => d["club"], club.ToString()),
                (ConfigurationId.Location, Location.Course, d => d["session"]["location"], "Course"),
                (ConfigurationId.Altitude, 5280, d => d["session"]["altitude"], "5280"),
                (ConfigurationId.Temperature, 55.5, d => d["environment"]["temperature"], "55.5"),
                (ConfigurationId.WindX, -3.25f, d => d["environment"]["windX"], "-3.25"),
                (ConfigurationId.PlayMode, PlayMode.NormalChipping, d => d["command"]["playMode"], "NormalChipping"),
                (ConfigurationId.DataPointsHidden, true, d => d["command"]["dataPointsHidden"], "true"),
            };

            foreach (var (id, value, onDevice, expected) in values)
            {
                await device.SetConfiguration(id, value);
                // ToJsonString quotes strings, so Trim('"') lets "Meters" and 5280 compare as
                // plain text; the null-conditional yields null until the path exists, and polling
                // continues.
                await StandIn.UntilDevice(d => onDevice(d)?.ToJsonString().Trim('"') == expected);
                await StandIn.Until(() => changed.Contains(id));
                // Int and float values come back as double, so the expected value is widened
                // first: 5280 becomes 5280.0 and -3.25f becomes -3.25.
                Assert.Equal(value is float or int ? Convert.ToDouble(value) : value, await device.GetConfiguration(id));
            }

            await device.Disconnect();

            var second = await StandIn.Connected();
            // The second connection's settings may arrive after Connect returns, so the club is
            // polled; .Result blocks on each read.
            await StandIn.Until(() => (Club)second.GetConfiguration(ConfigurationId.Club).Result == club);
            Assert.Equal(DistanceUnits.Meters, await second.GetConfiguration(ConfigurationId.DistanceUnits));
            Assert.Equal(layout, (List<DataPoint>)await second.GetConfiguration(ConfigurationId.ScreenLayout));
            // Switches units back to Yards, so the shared device state is not left in Meters for
            // the tests that follow.
            await second.SetConfiguration(ConfigurationId.DistanceUnits, DistanceUnits.Yards);
            await second.Disconnect();
        }

        [Fact]
        public async Task AValueOfTheWrongTypeAndAutoArmOffThrowAndSendNothing()
        {
            var device = await StandIn.Connected();
            var before = (await StandIn.Device()).ToJsonString();

            // Each value has the wrong type for its id: a string for an enum, a string for an int,
            // an int for an enum. AutoArm false is refused as well.
            await Assert.ThrowsAsync<Exception>(() => device.SetConfiguration(ConfigurationId.DistanceUnits, "Meters"));
            await Assert.ThrowsAsync<Exception>(() => device.SetConfiguration(ConfigurationId.Altitude, "5280"));
            await Assert.ThrowsAsync<Exception>(() => device.SetConfiguration(ConfigurationId.PlayMode, 1));
            await Assert.ThrowsAsync<Exception>(() => device.SetConfiguration(ConfigurationId.AutoArm, false));
            // Gives any wrongly sent command time to reach the device before the JSON is compared
            // with the earlier snapshot.
            await Task.Delay(200);

            Assert.Equal(before, (await StandIn.Device()).ToJsonString());
            await device.Disconnect();
        }
    }
}
