/*
 * The stand-in's launch monitor: the device state that it keeps for as long as it runs (shared by
 * every device name it advertises), the sockets connected to it and the shots it has taken. It
 * answers each message as DESIGN.md's wire table says and prints one line for each message it
 * receives or sends.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

class Device
{
    private readonly object _lock = new object();
    private readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> _sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();
    private readonly ConcurrentDictionary<string, ShotData> _shots = new ConcurrentDictionary<string, ShotData>();
    private JsonObject _config = JsonNode.Parse(
        """
        {"dataDisplay":"MultiDataPoints","distanceUnits":"Yards","speedUnits":"MPH","apexUnits":"Feet",
         "videoRecordingEnabled":true,"screenLayout":["CarryDistance","BallSpeed","LaunchAngle"],
         "normalizationEnabled":false,"normalizationElevation":0,"normalizationTemperature":70,
         "normalizationIndoorBallType":"Premium","normalizationOutdoorBallType":"Premium",
         "elevationUnits":"Feet","temperatureUnits":"Fahrenheit"}
        """).AsObject();
    private string _club = "Driver";
    private JsonObject _session = new JsonObject();
    private JsonObject _environment = new JsonObject();
    private JsonObject _command = new JsonObject();
    private int _heartbeatInterval = 2000;
    private int _heartbeatLimit = 3;
    private string _state = "Ready";

    public bool AnswerHeartbeat { get; set; } = true;

    public record ShotData(JsonNode Points, byte[] Video, string Timestamp);

    public ShotData FindShot(string id) => id != null && _shots.TryGetValue(id, out var shot) ? shot : null;

    public JsonObject Describe()
    {
        lock (_lock)
        {
            return new JsonObject
            {
                ["state"] = _state,
                ["config"] = _config.DeepClone(),
                ["club"] = _club,
                ["session"] = _session.DeepClone(),
                ["environment"] = _environment.DeepClone(),
                ["command"] = _command.DeepClone(),
                ["heartbeatInterval"] = _heartbeatInterval,
                ["heartbeatLimit"] = _heartbeatLimit
            };
        }
    }

    // Ends every device socket with no close handshake, as a lost connection does
    public void Drop()
    {
        foreach (var socket in _sockets.Keys)
        {
            socket.Abort();
        }
    }

    public async Task Serve(WebSocket socket)
    {
        var sendLock = new SemaphoreSlim(1, 1);
        _sockets[socket] = sendLock;
        var buffer = new byte[65536];

        try
        {
            while (true)
            {
                using var received = new MemoryStream();
                WebSocketReceiveResult result;

                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    received.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    Console.WriteLine("device received close, answers close");
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closed", CancellationToken.None);
                    break;
                }

                var text = Encoding.UTF8.GetString(received.ToArray());
                Console.WriteLine($"device received {text}");

                foreach (var answer in Handle(JsonNode.Parse(text).AsObject()))
                {
                    await Send(socket, sendLock, answer);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"device lost a connection: {ex.Message}");
        }
        finally
        {
            _sockets.TryRemove(socket, out _);
        }
    }

    private List<JsonObject> Handle(JsonObject message)
    {
        var payload = message["payload"]?.DeepClone().AsObject();

        lock (_lock)
        {
            switch ((string)message["messageType"])
            {
                case "GetStatus":
                    return [Status(_state)];
                case "GetDeviceInformation":
                    return [Answer("DeviceInformation", new JsonObject
                    {
                        ["firmwareVersion"] = "4.2.1",
                        ["hardwareRevision"] = "C",
                        ["serialNumber"] = "SN-0042",
                        ["modelNumber"] = "FSG-2",
                        ["softwareVersion"] = "7.3.0",
                        ["radarVersion"] = "2.8"
                    })];
                // This stub answers every battery request with the same fixed values: level 87,
                // charging, normal status. A real monitor reports its own charge.
                case "GetBattery":
                    return [Answer("Battery", new JsonObject { ["level"] = 87, ["charging"] = true, ["status"] = "StatusNormal" })];
                case "SetConfig":
                    _config = payload;
                    return [Answer("Config", _config.DeepClone())];
                case "GetConfig":
                    return [Answer("Config", _config.DeepClone())];
                case "SetClub":
                    _club = (string)payload["club"];
                    return [Answer("Club", new JsonObject { ["club"] = _club })];
                case "GetClub":
                    return [Answer("Club", new JsonObject { ["club"] = _club })];
                case "SetSession":
                    _session = payload;
                    return [];
                case "SetEnvironment":
                    _environment = payload;
                    return [];
                case "Command":
                    foreach (var field in payload.Where(f => f.Value != null))
                    {
                        _command[field.Key] = field.Value.DeepClone();
                    }

                    if (payload["powerState"] == null)
                    {
                        return [];
                    }

                    _state = (string)payload["powerState"] == "Sleep" ? "NotReady" : "Ready";
                    return [Status(_state)];
                case "GetHeartbeatConfig":
                    return [Heartbeat(null)];
                case "Heartbeat":
                    if ((string)payload["heartbeatMessage"] != "ping")
                    {
                        return [];
                    }

                    _heartbeatInterval = (int)payload["heartbeatInterval"];
                    _heartbeatLimit = (int)payload["heartbeatLimit"];
                    return AnswerHeartbeat ? [Heartbeat("pong")] : [];
                default:
                    return [];
            }
        }
    }

    /// <summary>
    /// Takes one shot: keeps its point cloud and video, and sends every connected socket the ball in
    /// flight, the shot data and the stage's data-ready status with the flags of what it holds. The
    /// device then stands ready again, as GetStatus answers.
    /// </summary>
    public async Task<string> Shot(JsonObject shot)
    {
        var points = shot["points"]?.DeepClone();
        var video = (string)shot["video"];
        var protobuf = (bool?)shot["protobuf"] ?? false;
        shot.Remove("points");
        shot.Remove("video");
        shot.Remove("protobuf");
        shot["shotId"] ??= Guid.NewGuid().ToString("N");
        shot["timestamp"] ??= DateTime.UtcNow.ToString("o");
        shot["shotType"] ??= "Launch";

        var id = (string)shot["shotId"];
        var normalized = (string)shot["shotType"] == "Normalized";
        _shots[id] = new ShotData(points, video == null ? null : Convert.FromBase64String(video), (string)shot["timestamp"]);

        var inFlight = Status("BallInFlight");
        var ready = Status((string)shot["shotType"] + "DataReady", points != null && !normalized, points != null && normalized, video != null, protobuf);

        foreach (var (socket, sendLock) in _sockets)
        {
            await Send(socket, sendLock, inFlight);
            await Send(socket, sendLock, Answer("ShotData", shot.DeepClone()));
            await Send(socket, sendLock, ready);
        }

        return id;
    }

    private static JsonObject Status(string state, bool pointCloud = false, bool normalizedPointCloud = false, bool video = false, bool protobuf = false)
    {
        return Answer("Status", new JsonObject
        {
            ["state"] = state,
            ["newVideoAvailable"] = video,
            ["newProtobufAvailable"] = protobuf,
            ["newPointCloudAvailable"] = pointCloud,
            ["newNormalizedPointCloudAvailable"] = normalizedPointCloud
        });
    }

    private JsonObject Heartbeat(string heartbeatMessage)
    {
        return Answer("Heartbeat", new JsonObject
        {
            ["heartbeatMessage"] = heartbeatMessage,
            ["heartbeatEnabled"] = true,
            ["heartbeatInterval"] = _heartbeatInterval,
            ["heartbeatLimit"] = _heartbeatLimit
        });
    }

    private static JsonObject Answer(string messageType, JsonNode payload)
    {
        return new JsonObject { ["messageType"] = messageType, ["payload"] = payload };
    }

    private static async Task Send(WebSocket socket, SemaphoreSlim sendLock, JsonObject message)
    {
        var text = message.ToJsonString();
        await sendLock.WaitAsync();

        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            Console.WriteLine($"device sent {text}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"device could not send {text}: {ex.Message}");
        }
        finally
        {
            sendLock.Release();
        }
    }
}
