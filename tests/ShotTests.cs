/*
 * Posts shots to StandIn's /stub/shot endpoint and checks what the SDK raises and fetches for
 * them. ShotEvent must carry each measurement with its calculation type. Each shot type must
 * produce its own state sequence and data-available events. GetPointCloud and GetShotVideo are
 * tried over both transports, for missing shots, and for accounts without access. Shoot returns
 * the id StandIn assigns, which the tests compare against event and fetch results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace EltaZa.LaunchMonitor.Tests
{
    public class ShotTests
    {
        /// <summary>
        /// Wire names of the Shot measurements; Property maps each one to a property by
        /// capitalizing its first letter, so ballSpeed becomes BallSpeed.
        /// </summary>
        private static readonly string[] Measurements =
        {
            "attackAngle", "ballSpeed", "clubPath", "clubSpeed", "faceAngle", "horizontalLaunchAngle", "smashFactor",
            "verticalLaunchAngle", "apex", "carryDistance", "side", "sideTotal", "spinAxis", "spinRate", "totalDistance"
        };

        private static async Task<string> Shoot(JsonObject shot)
        {
            return (string)JsonNode.Parse(await StandIn.Post("/stub/shot", shot.ToJsonString()))["shotId"];
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ShotEventCarriesEveryMeasurementAndCalculationTypeGiven(bool usb)
        {
            var device = await StandIn.Connected(usb: usb);
            var shots = new List<ShotEventArgs>();
            device.ShotEvent += (sender, e) => shots.Add(e);
            var posted = new JsonObject { ["shotType"] = "Flight", ["deviceId"] = "fsg_1234", ["timestamp"] = "2026-05-04T10:11:12Z" };
            // Leaves out side so the test can check that an absent measurement and its calculation
            // type stay null.
            var given = Measurements.Where(m => m != "side").ToArray();
            for (var i = 0; i < given.Length; i++)
            {
                // Gives every field a distinct value, so a swapped mapping fails: i=0 gives 10.5
                // Measured and i=1 gives 11.5 Predicted.
                posted[given[i]] = 10.5 + i;
                posted[given[i] + "CalculationType"] = i % 2 == 0 ? "Measured" : "Predicted";
            }

            var shotId = await Shoot(posted);
            await StandIn.Until(() => shots.Count == 1);

            var shot = shots[0].Shot;
            Assert.Equal(ShotType.Flight, shots[0].Type);
            Assert.Equal(shotId, shot.Id);
            Assert.Equal("fsg_1234", shot.DeviceId);
            // Compared in UTC so the check does not depend on the machine's time zone.
            Assert.Equal(new DateTime(2026, 5, 4, 10, 11, 12, DateTimeKind.Utc), shot.Timestamp.ToUniversalTime());
            for (var i = 0; i < given.Length; i++)
            {
                Assert.Equal(10.5 + i, Property(shot, given[i]));
                Assert.Equal(i % 2 == 0 ? CalculationType.Measured : CalculationType.Predicted, Property(shot, given[i] + "CalculationType"));
            }

            Assert.Null(shot.Side);
            Assert.Null(shot.SideCalculationType);
            await device.Disconnect();
        }

        /// <summary>
        /// Reads a Shot property through reflection from its wire name; a name with no matching
        /// property makes GetProperty return null, and GetValue then throws.
        /// </summary>
        private static object Property(Shot shot, string wireName)
        {
            return typeof(Shot).GetProperty(char.ToUpper(wireName[0]) + wireName.Substring(1)).GetValue(shot);
        }

        [Fact]
        public async Task StateAndEachDataEventFollowWhatTheShotHolds()
        {
            var device = await StandIn.Connected();
            var states = new List<State>();
            var events = new List<string>();
            device.StateChangedEvent += (sender, e) => states.Add(e.State);
            device.PointCloudAvailableEvent += (sender, e) => events.Add("PointCloud " + e.ShotId);
            device.NormalizedPointCloudAvailableEvent += (sender, e) => events.Add("NormalizedPointCloud " + e.ShotId);
            device.VideoAvailableEvent += (sender, e) => events.Add("Video " + e.ShotId);
            device.ProtobufAvailableEvent += (sender, e) => events.Add("Protobuf " + e.ShotId);

            var launch = await Shoot(new JsonObject
            {
                ["shotType"] = "Launch",
                ["points"] = new JsonArray(new JsonObject { ["offset"] = 0, ["x"] = 1.0, ["y"] = 2.0, ["z"] = 3.0 }),
                ["video"] = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
                ["protobuf"] = true
            });
            // A Launch shot with points, video and protobuf should give two states and three
            // events.
            await StandIn.Until(() => states.Count == 2 && events.Count == 3);
            var normalized = await Shoot(new JsonObject
            {
                ["shotType"] = "Normalized",
                ["points"] = new JsonArray(new JsonObject { ["offset"] = 0, ["x"] = 1.0, ["y"] = 2.0, ["z"] = 3.0 })
            });
            // A Normalized shot adds two states and only the normalized point-cloud event.
            await StandIn.Until(() => states.Count == 4 && events.Count == 4);
            // Waits a little longer so that any extra event would break the exact comparisons
            // below.
            await Task.Delay(200);

            Assert.Equal(new[] { State.BallInFlight, State.LaunchDataReady, State.BallInFlight, State.NormalizedDataReady }, states);
            // Events may arrive in any order, so they are sorted before comparing.
            Assert.Equal(new[] { "NormalizedPointCloud " + normalized, "PointCloud " + launch, "Protobuf " + launch, "Video " + launch }, events.OrderBy(e => e));
            await device.Disconnect();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PointCloudAndVideoOfAShotAreFetched(bool usb)
        {
            var device = await StandIn.Connected(usb: usb);
            var shotId = await Shoot(new JsonObject
            {
                ["timestamp"] = "2026-05-04T10:11:12Z",
                ["points"] = new JsonArray(
                    new JsonObject { ["offset"] = 0, ["x"] = 1.5, ["y"] = -2.0, ["z"] = 0.25 },
                    new JsonObject { ["offset"] = 7, ["x"] = 3.0, ["y"] = 4.0, ["z"] = -5.5 }),
                ["video"] = Convert.ToBase64String(new byte[] { 0, 42, 255, 7 })
            });

            // Fetched data must round-trip: offsets and coordinates, including negatives, and
            // video bytes, including 0 and 255.
            var pointCloud = await device.GetPointCloud(shotId);
            var video = new MemoryStream();
            await (await device.GetShotVideo(shotId)).CopyToAsync(video);

            Assert.Equal("2026-05-04T10:11:12Z", pointCloud.Timestamp);
            Assert.Equal(new[] { (0, 1.5, -2.0, 0.25), (7, 3.0, 4.0, -5.5) }, pointCloud.Points.Select(p => (p.Offset, p.X, p.Y, p.Z)));
            Assert.Equal(new byte[] { 0, 42, 255, 7 }, video.ToArray());
            // An unknown shot id fails with HttpRequestException rather than an empty result.
            await Assert.ThrowsAsync<HttpRequestException>(() => device.GetPointCloud("no-such-shot"));
            await Assert.ThrowsAsync<HttpRequestException>(() => device.GetShotVideo("no-such-shot"));
            await device.Disconnect();
        }

        [Fact]
        public async Task PointCloudAndVideoNeedTheirGroups()
        {
            var device = await StandIn.Connected("streaming-only");
            var shotId = await Shoot(new JsonObject
            {
                ["points"] = new JsonArray(new JsonObject { ["offset"] = 0, ["x"] = 1.0, ["y"] = 2.0, ["z"] = 3.0 }),
                ["video"] = Convert.ToBase64String(new byte[] { 1 })
            });

            // The streaming-only account lacks the point-cloud and video claims.
            await Assert.ThrowsAsync<NotAuthorizedException>(() => device.GetPointCloud(shotId));
            await Assert.ThrowsAsync<NotAuthorizedException>(() => device.GetShotVideo(shotId));
            await device.Disconnect();
        }
    }
}
