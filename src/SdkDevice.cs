/*
 * Drives one launch monitor over a secure WebSocket and turns its JSON messages into events.
 * Connect opens the socket, sends a series of get requests, starts the Receive loop and waits
 * briefly for device information. Receive then dispatches each message on its messageType to
 * update state, configuration, battery and heartbeat data or to raise a shot event. Settings
 * travel the other way: SetConfiguration copies one of four cached payloads, changes one field,
 * sends the whole payload and, once the send completes, compares it with the cache to raise change
 * events. A ping/pong heartbeat on two one-shot timers aborts the socket after too many missed
 * pongs, which ends Receive and moves the state to Disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Serilog;
using System.Net.Security;
using System.Security.Authentication;
using System.Timers;

namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// Holds all per-connection state in instance fields. The WebSocket, the cached payloads and
    /// the heartbeat counters are touched from the caller's thread, the receive loop and timer
    /// callbacks, with no lock around them.
    /// </summary>
    internal class SdkDevice : IDevice
    {
        /// <summary>
        /// Events may be raised on different threads. Receive raises them for incoming messages.
        /// The Send paths raise ConfigurationChangedEvent on the caller's path once a send has
        /// completed. A handler runs inline, so it delays whichever of these invoked it.
        /// </summary>
        public event EventHandler<ShotEventArgs> ShotEvent;
        public event EventHandler<StateChangedEventArgs> StateChangedEvent;
        public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChangedEvent;
        public event EventHandler<VideoAvailableEventArgs> VideoAvailableEvent;
        public event EventHandler<ProtobufAvailableEventArgs> ProtobufAvailableEvent;
        public event EventHandler<PointCloudAvailableEventArgs> PointCloudAvailableEvent;
        public event EventHandler<NormalizedPointCloudAvailableEventArgs> NormalizedPointCloudAvailableEvent;
        public event EventHandler<BatteryStateChangedEventArgs> BatteryStateChanged;

        public string Id { get; internal set; }
        public State State { get; internal set; }
        /// <summary>
        /// Replaced as a whole new object each time a device information message arrives, so a
        /// reference read earlier keeps the older values.
        /// </summary>
        public DeviceInformation DeviceInformation { get; internal set; } = new DeviceInformation();
        public BatteryState BatteryState { get; internal set; } = new BatteryState();
        /// <summary>
        /// Last known payloads, whether received from the device or sent by this class.
        /// SetConfiguration copies one of them, changes a single field and sends the copy, so every
        /// other field goes out with its cached value.
        /// </summary>
        private ConfigPayload _configPayload = new ConfigPayload();
        private SessionPayload _sessionPayload = new SessionPayload();
        private EnvironmentPayload _environmentPayload = new EnvironmentPayload();
        private CommandPayload _commandPayload = new CommandPayload();
        /// <summary>
        /// Set in the constructor with a string enum converter, so enums are written and read by
        /// name in both directions.
        /// </summary>
        private JsonSerializerOptions _options;
        private ClientWebSocket _socket;
        /// <summary>
        /// Cache read by GetConfiguration. Only the keys added in the constructor can ever be
        /// updated, because UpdateConfiguration ignores ids that are not already present.
        /// </summary>
        private Dictionary<ConfigurationId, object> _configuration = new Dictionary<ConfigurationId, object>();
        /// <summary>
        /// Id of the latest shot, used to tag asset-available events. SetState empties it whenever
        /// the state leaves the shot-progress states.
        /// </summary>
        private string _shotId = "";
        private readonly object timeoutTimerLock = new object();
        private string _uriFormat = "wss://{0}";
        /// <summary>
        /// Static, so it is shared by every instance in the process. It lists hosts whose device
        /// certificate is accepted. Connect adds hosts here and nothing in this class removes them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> _deviceCertificateHosts = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Task of the running receive loop. Disconnect awaits it so that it returns only after the
        /// loop has cleaned up and set the Disconnected state.
        /// </summary>
        private Task _receive;

        /// <summary>
        /// Signalled by Receive when device information arrives. It exists only while Connect is
        /// waiting, and is null at all other times.
        /// </summary>
        private ManualResetEvent _deviceInformationReceived;

        /// <summary>
        /// These flags make each asset-available event fire at most once per shot. A ShotData
        /// message clears them, and UpdateStatus sets the matching flag when it raises the event.
        /// </summary>
        private bool _newVideoAvailableSent = false;
        private bool _newProtobufAvailableSent = false;
        private bool _newPointCloudAvailableSent = false;
        private bool _newNormalizedPointCloudAvailableSent = false;
        /// <summary>
        /// Only ever set to true, by SetConfiguration for a non-Normal play mode. Nothing here
        /// clears it, so every later Disconnect sends a Normal play mode command.
        /// </summary>
        private bool _playmodeChanged = false;
        /// <summary>
        /// Heartbeat period in milliseconds. The send and response timer intervals are derived from
        /// it only when StartHeartbeat runs, so a change made while running has no effect until the
        /// next start.
        /// </summary>
        internal int _heartbeatInterval = 2000;
        internal int _heartbeatLimit = 3;
        /// <summary>
        /// Value held before the last change made by SetHeartbeatInterval or SetHeartbeatLimit.
        /// Those setters act only when the new value differs, so after any change the previous
        /// value differs from the current one. Equal values therefore mean the setting was never
        /// changed and is still at its initial value.
        /// </summary>
        internal int _heartbeatIntervalPrevious = 2000;
        internal int _heartbeatLimitPrevious = 3;
        /// <summary>
        /// Counts response-timer expiries since the last pong. Reaching _heartbeatLimit aborts the
        /// socket.
        /// </summary>
        internal int _heartbeatsMissed = 0;
        internal bool _heartbeatEnabled = false;
        /// <summary>
        /// Set by either heartbeat setter. When set, Connect starts the heartbeat with the local
        /// values instead of asking the device for its heartbeat configuration.
        /// </summary>
        internal bool _heartbeatConfigSet = false;
        /// <summary>
        /// Both timers have AutoReset false, so each Start gives exactly one Elapsed. The send
        /// callback restarts both of them after every ping.
        /// </summary>
        private System.Timers.Timer _heartbeatSendTimer = new System.Timers.Timer();
        private System.Timers.Timer _heartbeatResponseTimer = new System.Timers.Timer();
        private System.Threading.Timer timeoutTimer;
        /// <summary>
        /// Floor in milliseconds for both derived heartbeat intervals. It keeps a zero, tiny or
        /// negative _heartbeatInterval from giving a zero or negative timer interval.
        /// </summary>
        private const int minHeartbeatInverval = 500;

        /// <summary>
        /// Seeds the configuration cache with 25 ids. AutoArm starts as true and Club as Unknown.
        /// The others take the defaults of freshly constructed payloads, so GetConfiguration has an
        /// answer before the device reports anything.
        /// </summary>
        internal SdkDevice()
        {
            _configuration.Add(ConfigurationId.AutoArm, true);
            _configuration.Add(ConfigurationId.Club, Club.Unknown);
            _configuration.Add(ConfigurationId.DataDisplay, _configPayload.dataDisplay);
            _configuration.Add(ConfigurationId.DistanceUnits, _configPayload.distanceUnits);
            _configuration.Add(ConfigurationId.SpeedUnits, _configPayload.speedUnits);
            _configuration.Add(ConfigurationId.ApexUnits, _configPayload.apexUnits);
            _configuration.Add(ConfigurationId.VideoRecordingEnabled, _configPayload.videoRecordingEnabled);
            _configuration.Add(ConfigurationId.ScreenLayout, _configPayload.screenLayout);
            _configuration.Add(ConfigurationId.NormalizationEnabled, _configPayload.normalizationEnabled);
            _configuration.Add(ConfigurationId.NormalizationElevation, _configPayload.normalizationElevation);
            _configuration.Add(ConfigurationId.NormalizationTemperature, _configPayload.normalizationTemperature);
            _configuration.Add(ConfigurationId.NormalizationIndoorBallType, _configPayload.normalizationIndoorBallType);
            _configuration.Add(ConfigurationId.NormalizationOutdoorBallType, _configPayload.normalizationOutdoorBallType);
            _configuration.Add(ConfigurationId.Location, _sessionPayload.location);
            _configuration.Add(ConfigurationId.Altitude, _sessionPayload.altitude);
            _configuration.Add(ConfigurationId.Temperature, _environmentPayload.temperature);
            _configuration.Add(ConfigurationId.AtmosphericPressure, _environmentPayload.atmosphericPressure);
            _configuration.Add(ConfigurationId.WindX, _environmentPayload.windX);
            _configuration.Add(ConfigurationId.WindY, _environmentPayload.windY);
            _configuration.Add(ConfigurationId.WindZ, _environmentPayload.windZ);
            _configuration.Add(ConfigurationId.PlayMode, _commandPayload.playMode);
            _configuration.Add(ConfigurationId.DataPointsHidden, _commandPayload.dataPointsHidden);
            _configuration.Add(ConfigurationId.DisplayNormalizedData, _commandPayload.displayNormalizedData);
            _configuration.Add(ConfigurationId.ElevationUnits, _configPayload.elevationUnits);
            _configuration.Add(ConfigurationId.TemperatureUnits, _configPayload.temperatureUnits);

            // With JsonStringEnumConverter, enum values such as messageType are serialized and
            // parsed as their names rather than as numbers.
            _options = new JsonSerializerOptions
            {
                Converters = { new JsonStringEnumConverter() },
            };

            // With the default _heartbeatInterval of 2000 these resolve to 1500 ms between pings
            // and 500 ms to wait for each pong. StartHeartbeat recomputes both from the current
            // values.
            _heartbeatSendTimer.Elapsed += _heartbeatSendTimer_Elapsed;
            _heartbeatSendTimer.AutoReset = false;
            _heartbeatSendTimer.Interval = HeartbeatSendInterval;

            _heartbeatResponseTimer.Elapsed += _heartbeatResponseTimer_Elapsed;
            _heartbeatResponseTimer.AutoReset = false;
            _heartbeatResponseTimer.Interval = HeartbeatNonResponseInterval;
        }

        /// <summary>
        /// Disposes a socket that is still open when the object is collected. It does not stop the
        /// heartbeat timers.
        /// </summary>
        ~SdkDevice()
        {
            CleanupSocket();
        }

        /// <summary>
        /// The null check lets Receive and the connect-failure path both call this without harm. It
        /// resets the heartbeat flag and the miss count but leaves the timers running, which is why
        /// callers call StopHeartbeat first.
        /// </summary>
        private void CleanupSocket()
        {
            if (_socket != null)
            {
                _socket.Dispose();
                _socket = null;
                _heartbeatEnabled = false;
                _heartbeatsMissed = 0;
            }
        }

        /// <summary>
        /// Accepts a certificate that has no policy errors. It also accepts one with errors when
        /// the sender is an HttpWebRequest whose host was registered by a USB or direct IP Connect.
        /// Any other sender with errors is rejected.
        /// </summary>
        private static bool AcceptDeviceCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None
                || (sender is HttpWebRequest request && _deviceCertificateHosts.ContainsKey(request.RequestUri.Host));
        }

        internal string ConnectUrl { get; set; }
        internal string DirectIpAddress { get; set; }
        internal string UsbIpAddress { get; set; }
        public bool UsbConnected { get; internal set; }
        internal string RestUrl { get; set; }

        /// <summary>
        /// Chooses the endpoint, registers certificate acceptance for local connections and opens
        /// the socket. It then sends the initial requests before starting Receive, so the replies
        /// wait on the socket until the loop reads them. The USB flag takes precedence when both
        /// flags are true. A second call while a socket exists only logs.
        /// </summary>
        public async Task Connect(bool useUsbConnection = false, bool useDirectIPConnection = false)
        {
            string uriString;

            if (useUsbConnection)
            {
                Log.Information("Using USB connection");
                uriString = string.Format(_uriFormat, UsbIpAddress + ":8443");
                RestUrl = UsbIpAddress;
            }
            else if (useDirectIPConnection)
            {
                if(DirectIpAddress != null)
                {
                    Log.Information("Using direct IP connection");
                    // The direct IP address is used as given, so any port must already be part of
                    // DirectIpAddress.
                    uriString = string.Format(_uriFormat, DirectIpAddress);
                }
                else
                {
                    Log.Warning("LM: {id}, Created device does not have direct IP. Use another connection method", Id);
                    throw new Exception("Device does not have direct IP");
                }
            }
            else
            {
               uriString = string.Format(_uriFormat, ConnectUrl);
            }

            var uri = new Uri(uriString);

            //Accept the Launch Monitor's own certificate on a USB/DirectIP connection: for its address alone, through one callback
            if (useUsbConnection || useDirectIPConnection)
            {
                // The host is added before the handler is registered. The handler is removed
                // before it is added, so repeated connects leave exactly one copy of the callback
                // on the process-wide ServicePointManager.
                _deviceCertificateHosts[uri.Host] = true;
                ServicePointManager.ServerCertificateValidationCallback -= AcceptDeviceCertificate;
                ServicePointManager.ServerCertificateValidationCallback += AcceptDeviceCertificate;
            }

            // The same bearer form is built again for every HTTP request further down.
            var accessToken = string.Format("Bearer {0}", Authentication.AccessToken);

            if (_socket == null)
            {
                _socket = new ClientWebSocket();
                // The token is attached as a request header, so it is sent only during the
                // WebSocket handshake. A token refreshed later does not reach this socket.
                _socket.Options.SetRequestHeader("Authorization", accessToken);

                try
                {
                    Log.Debug("Attempting to connect to {uri}", uri);

                    await _socket.ConnectAsync(uri, CancellationToken.None);

                    Log.Information("Connected {uri}", uri);

                    // The Connected state is raised before any request is sent, so state handlers
                    // run while the device has not yet replied to anything.
                    SetState(State.Connected);

                    await SendGetStatus();

                    // The wait handle is created before the device information request goes out
                    // and before Receive starts. This ensures the reply finds a handle to signal.
                    _deviceInformationReceived = new ManualResetEvent(false);
                    await SendGetDeviceInformation();

                    await SendGetBattery();

                    await SendGetConfiguration();

                    await SendGetClub();

                    // If a heartbeat setter was used, pings start at once with the local values.
                    // Otherwise the device is asked for its heartbeat configuration, and
                    // UpdateHeartbeatInformation starts or negotiates the heartbeat when the reply
                    // arrives.
                    if (_heartbeatConfigSet)
                    {
                        StartHeartbeat();
                    }
                    else
                    {
                        await SendGetHeartbeatConfig();
                    }

                    // Receive is started and not awaited here. The task is kept so Disconnect can
                    // wait for the loop to finish.
                    _receive = Receive();

                    // Blocks the calling thread for up to 1000 ms. The result is ignored, so
                    // Connect completes even if no device information arrived, and
                    // DeviceInformation then keeps its earlier value.
                    _deviceInformationReceived.WaitOne(1000);
                    // The field is cleared before the handle is disposed, so the null-conditional
                    // Set in Receive skips the handle once it is no longer valid.
                    var deviceInformationReceived = _deviceInformationReceived;
                    _deviceInformationReceived = null;
                    deviceInformationReceived.Dispose();
                }
                catch (WebSocketException ex)
                {
                    StopHeartbeat();
                    CleanupSocket();

                    // A TLS failure shows up as an AuthenticationException at the base of the
                    // WebSocketException, and it gets a certificate-specific log line. Other
                    // exception types are not caught here and pass to the caller unchanged.
                    if (ex.GetBaseException() is AuthenticationException)
                    {
                        Log.Error(ex, "Launch Monitor certificate expired. Please update to a newer version of LM firmware");
                    }
                    else
                    {
                        Log.Error(ex, "Could not connect to launch monitor. Verify simultaneous connection limit is not exceeded");
                    }

                    // The socket has already been disposed and nulled, so a later Connect call
                    // builds a new one.
                    throw new ConnectionException();
                }
            }
            else
            {
                Log.Information("Socket already connected");
            }
        }

        /// <summary>
        /// Loops until the socket closes. Each iteration assembles one complete message, reads its
        /// messageType and hands it to the matching update method. A message that fails to parse is
        /// logged and skipped, and the loop keeps going. When the loop ends it cleans up and raises
        /// the Disconnected state.
        /// </summary>
        private async Task Receive()
        {
            // A single 4096-byte buffer is reused for every frame. Larger messages are assembled
            // in the MemoryStream. A 10,000-byte message arrives as 4096, 4096 and 1808 bytes
            // before EndOfMessage is true.
            var buffer = new ArraySegment<byte>(new byte[4096]);

            while (true)
            {
                using (var ms = new MemoryStream())
                {
                    WebSocketReceiveResult result;

                    // Each result's bytes are appended to the stream, so fragments join in order
                    // until the final fragment sets EndOfMessage.
                    do
                    {
                        try
                        {
                            result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Connection lost");
                            // Any receive error, including the one caused by a heartbeat Abort,
                            // becomes a synthetic close result with zero bytes. The write then
                            // adds nothing, and the close branch below ends the loop.
                            result = new WebSocketReceiveResult(0, WebSocketMessageType.Close, true);
                        }
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    }
                    while (!result.EndOfMessage);

                    // The close branch handles both a real close frame from the device and the
                    // synthetic one made above. It stops the heartbeat before disposing the socket
                    // so that no ping callback runs against a null socket.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        Log.Warning("Closed, reason {reason}", result.CloseStatusDescription);
                        StopHeartbeat();
                        CleanupSocket();
                        break;
                    }

                    ms.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(ms, Encoding.UTF8))
                    {
                        var stringMessage = await reader.ReadToEndAsync();

                        try
                        {
                            // Each message is parsed twice. The first pass reads into Message only
                            // to learn messageType, and each case then parses the same text again
                            // into its specific type to get the payload. An exception in either
                            // pass, or in a handler, falls to the catch at the bottom.
                            var message = JsonSerializer.Deserialize<Message>(stringMessage, _options);

                            switch (message.messageType)
                            {
                                case MessageType.Club:
                                    var clubMessage = JsonSerializer.Deserialize<ClubMessage>(stringMessage, _options);
                                    Log.Information("Club Received {}", clubMessage.payload.club);
                                    Log.Debug("Club data {@Club}", clubMessage.payload);
                                    UpdateClub(clubMessage.payload);
                                    break;
                                case MessageType.Config:
                                    var configMessage = JsonSerializer.Deserialize<ConfigMessage>(stringMessage, _options);
                                    Log.Information("Config Received");
                                    Log.Debug("Config data {@Config}", configMessage.payload);
                                    SetConfigurationPayload(configMessage.payload);
                                    break;
                                case MessageType.Status:
                                    var statusMessage = JsonSerializer.Deserialize<StatusMessage>(stringMessage, _options);
                                    Log.Information("Status Received");
                                    Log.Debug("Status data {@Config}", statusMessage.payload);
                                    UpdateStatus(statusMessage.payload);
                                    break;
                                case MessageType.DeviceInformation:
                                    var deviceInformationMessage = JsonSerializer.Deserialize<DeviceInformationMessage>(stringMessage, _options);
                                    Log.Information("Device Invormation Received");
                                    Log.Debug("Device Invormation data {@Config}", deviceInformationMessage.payload);
                                    UpdateDeviceInformation(deviceInformationMessage.payload);
                                    // The handle is signalled only while Connect is waiting. At
                                    // any other time the field is null and this does nothing.
                                    _deviceInformationReceived?.Set();
                                    break;
                                case MessageType.Battery:
                                    var batterMessage = JsonSerializer.Deserialize<BatteryMessage>(stringMessage, _options);
                                    Log.Information("Battery Received");
                                    Log.Debug("Battery data {@Config}", batterMessage.payload);
                                    UpdateBatteryInformation(batterMessage.payload);
                                    break;
                                case MessageType.Heartbeat:
                                    HeartbeatMessage heartbeatMessage = JsonSerializer.Deserialize<HeartbeatMessage>(stringMessage, _options);
                                    // Pong handling runs on this loop, so a slow handler for an
                                    // earlier message delays the pong and can make the response
                                    // timer count a miss.
                                    UpdateHeartbeatInformation(heartbeatMessage.payload);
                                    break;
                                case MessageType.ShotData:
                                    var shotMessage = JsonSerializer.Deserialize<ShotMessage>(stringMessage, _options);

                                    // Only shotMessage is null-checked. A shot message without a
                                    // payload throws on the next line and is logged by the catch
                                    // below, and no ShotEvent is raised.
                                    var shotMessagePayload = shotMessage?.payload;

                                    ShotEventArgs shotEventArgs = new ShotEventArgs();

                                    // A new shot id is recorded and all four asset flags are
                                    // cleared, so later status messages can each raise their
                                    // asset-available event once for this shot.
                                    _shotId = shotMessagePayload.shotId;
                                    _newVideoAvailableSent = false;
                                    _newProtobufAvailableSent = false;
                                    _newPointCloudAvailableSent = false;
                                    _newNormalizedPointCloudAvailableSent = false;
                                    shotEventArgs.Type = shotMessagePayload.shotType;

                                    Shot shot = new Shot
                                    {
                                        Id = shotMessagePayload.shotId,
                                        DeviceId = shotMessagePayload.deviceId,
                                        Timestamp = shotMessagePayload.timestamp,
                                        AttackAngle = shotMessagePayload.attackAngle,
                                        BallSpeed = shotMessagePayload.ballSpeed,
                                        ClubPath = shotMessagePayload.clubPath,
                                        ClubSpeed = shotMessagePayload.clubSpeed,
                                        FaceAngle = shotMessagePayload.faceAngle,
                                        HorizontalLaunchAngle = shotMessagePayload.horizontalLaunchAngle,
                                        SmashFactor = shotMessagePayload.smashFactor,
                                        VerticalLaunchAngle = shotMessagePayload.verticalLaunchAngle,
                                        Apex = shotMessagePayload.apex,
                                        CarryDistance = shotMessagePayload.carryDistance,
                                        Side = shotMessagePayload.side,
                                        SideTotal = shotMessagePayload.sideTotal,
                                        SpinAxis = shotMessagePayload.spinAxis,
                                        SpinRate = shotMessagePayload.spinRate,
                                        TotalDistance = shotMessagePayload.totalDistance
                                    };

                                    // A calculation type is copied only when the payload carries
                                    // one. Where the payload has none, the Shot keeps whatever
                                    // default its own property has.
                                    if (shotMessagePayload.attackAngleCalculationType != null)
                                    {
                                        shot.AttackAngleCalculationType = shotMessagePayload.attackAngleCalculationType;
                                    }

                                    if (shotMessagePayload.ballSpeedCalculationType != null)
                                    {
                                        shot.BallSpeedCalculationType = shotMessagePayload.ballSpeedCalculationType;
                                    }

                                    if (shotMessagePayload.clubPathCalculationType != null)
                                    {
                                        shot.ClubPathCalculationType = shotMessagePayload.clubPathCalculationType;
                                    }

                                    if (shotMessagePayload.clubSpeedCalculationType != null)
                                    {
                                        shot.ClubSpeedCalculationType = shotMessagePayload.clubSpeedCalculationType;
                                    }

                                    if (shotMessagePayload.faceAngleCalculationType != null)
                                    {
                                        shot.FaceAngleCalculationType = shotMessagePayload.faceAngleCalculationType;
                                    }

                                    if (shotMessagePayload.horizontalLaunchAngleCalculationType != null)
                                    {
                                        shot.HorizontalLaunchAngleCalculationType = shotMessagePayload.horizontalLaunchAngleCalculationType;
                                    }

                                    if (shotMessagePayload.smashFactorCalculationType != null)
                                    {
                                        shot.SmashFactorCalculationType = shotMessagePayload.smashFactorCalculationType;
                                    }

                                    if (shotMessagePayload.verticalLaunchAngleCalculationType != null)
                                    {
                                        shot.VerticalLaunchAngleCalculationType = shotMessagePayload.verticalLaunchAngleCalculationType;
                                    }
                                    if (shotMessagePayload.apexCalculationType != null)
                                    {
                                        shot.ApexCalculationType = shotMessagePayload.apexCalculationType;
                                    }

                                    if (shotMessagePayload.carryDistanceCalculationType != null)
                                    {
                                        shot.CarryDistanceCalculationType = shotMessagePayload.carryDistanceCalculationType;
                                    }

                                    if (shotMessagePayload.sideCalculationType != null)
                                    {
                                        shot.SideCalculationType = shotMessagePayload.sideCalculationType;
                                    }

                                    if (shotMessagePayload.sideTotalCalculationType != null)
                                    {
                                        shot.SideTotalCalculationType = shotMessagePayload.sideTotalCalculationType;
                                    }

                                    if (shotMessagePayload.spinAxisCalculationType != null)
                                    {
                                        shot.SpinAxisCalculationType = shotMessagePayload.spinAxisCalculationType;
                                    }

                                    if (shotMessagePayload.spinRateCalculationType != null)
                                    {
                                        shot.SpinRateCalculationType = shotMessagePayload.spinRateCalculationType;
                                    }

                                    if (shotMessagePayload.totalDistanceCalculationType != null)
                                    {
                                        shot.TotalDistanceCalculationType = shotMessagePayload.totalDistanceCalculationType;
                                    }

                                    shotEventArgs.Shot = shot;

                                    Log.Information("Shot Received {}", shot.Id);
                                    Log.Debug("Shot data {@Shot}", shot);

                                    // Raised synchronously on the receive loop. No further
                                    // message, including heartbeat pongs, is read until all
                                    // handlers return.
                                    ShotEvent?.Invoke(this, shotEventArgs);

                                    break;
                                default:
                                    Log.Warning("Received unhandled message {@message}", message);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Parse and handler errors are logged here and the loop moves on to
                            // the next message, so one bad message does not close the connection.
                            Log.Warning("Could not deserialize message {@message}, ex: {ex}", stringMessage, ex);
                        }
                    }
                }
            }

            // This runs only after a close result breaks the loop. The socket is already null by
            // then, so the cleanup call does nothing and the state then becomes Disconnected.
            CleanupSocket();
            SetState(State.Disconnected);
        }

        /// <summary>
        /// Polls every millisecond until the socket is no longer connecting. It then stops the
        /// heartbeat, deactivates the session, restores the Normal play mode if it was changed, and
        /// sends a close frame. Awaiting _receive returns once the loop has processed the device's
        /// close.
        /// </summary>
        public async Task Disconnect()
        {
            if (_socket != null)
            {
                while (_socket.State == WebSocketState.Connecting)
                {
                    await Task.Delay(1);
                }

                StopHeartbeat();
                // Deactivating the session goes through SendSession, so a failed send throws out
                // of Disconnect before the close frame is sent.
                await setSessionActive(false);

                if (_playmodeChanged)
                {
                    await setPlaymodeNormal();
                }

                // Only the output side is closed. Receive keeps running until the device answers
                // with its own close, which lets the receive loop perform the cleanup and the
                // state change.
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Client closed", CancellationToken.None);

                await _receive;
            }
        }

        /// <summary>
        /// Acts and raises StateChangedEvent only when the state actually changes. A repeated
        /// status with the same state is ignored.
        /// </summary>
        private void SetState(State state)
        {
            if (state != State)
            {
                // The shot id survives only through the four shot-progress states. For example,
                // Connected to BallInFlight keeps it, while LaunchDataReady back to Connected
                // clears it, so assets reported after that carry an empty shot id.
                if (state != State.BallInFlight
                 && state != State.LaunchDataReady
                 && state != State.FlightDataReady
                 && state != State.NormalizedDataReady)
                {
                    _shotId = "";
                }

                State = state;

                StateChangedEvent?.Invoke(this, new StateChangedEventArgs { State = state });

                Log.Information("LM: {id}, State {state}", Id, State);
            }
        }

        /// <summary>
        /// The device's club report goes through UpdateConfiguration, so it raises
        /// ConfigurationChangedEvent. A club set locally is written to the cache directly and
        /// raises nothing.
        /// </summary>
        private void UpdateClub(ClubPayload clubPayload)
        {
            UpdateConfiguration(ConfigurationId.Club, clubPayload.club);
        }

        /// <summary>
        /// The state is applied first, so the shot id is already cleared if the state left the
        /// shot-progress states. The asset events below then carry an empty id.
        /// </summary>
        private void UpdateStatus(StatusPayload statusPayload)
        {
            SetState(statusPayload.state);

            // An event fires only on the first status reporting the asset after a shot. A status
            // reporting it before any shot has arrived also fires once, with an empty shot id.
            if (statusPayload.newVideoAvailable && !_newVideoAvailableSent)
            {
                _newVideoAvailableSent = true;
                VideoAvailableEvent?.Invoke(this, new VideoAvailableEventArgs { ShotId = _shotId });
            }

            if (statusPayload.newProtobufAvailable && !_newProtobufAvailableSent)
            {
                _newProtobufAvailableSent = true;
                ProtobufAvailableEvent?.Invoke(this, new ProtobufAvailableEventArgs { ShotId = _shotId });
            }

            if (statusPayload.newPointCloudAvailable && !_newPointCloudAvailableSent)
            {
                _newPointCloudAvailableSent = true;
                PointCloudAvailableEvent?.Invoke(this, new PointCloudAvailableEventArgs { ShotId = _shotId });
            }

            if (statusPayload.newNormalizedPointCloudAvailable && !_newNormalizedPointCloudAvailableSent)
            {
                _newNormalizedPointCloudAvailableSent = true;
                NormalizedPointCloudAvailableEvent?.Invoke(this, new NormalizedPointCloudAvailableEventArgs { ShotId = _shotId });
            }
        }

        private void UpdateDeviceInformation(DeviceInformationPayload statusPayload)
        {
            DeviceInformation = new DeviceInformation
            {
                FirmwareVersion = statusPayload.firmwareVersion,
                HardwareRevision = statusPayload.hardwareRevision,
                SerialNumber = statusPayload.serialNumber,
                ModelNumber = statusPayload.modelNumber,
                SoftwareVersion = statusPayload.softwareVersion,
                RadarVersion = statusPayload.radarVersion
            };
        }

        /// <summary>
        /// The battery state is replaced as a whole and BatteryStateChanged fires on every battery
        /// message, whether or not any value changed.
        /// </summary>
        private void UpdateBatteryInformation(BatteryPayload payload)
        {
            BatteryState = new BatteryState
            {
                Level = payload.level,
                IsCharging = payload.charging,
                Status = payload.status
            };

            BatteryStateChanged?.Invoke(this, new BatteryStateChangedEventArgs { BatteryState = BatteryState });
        }

        /// <summary>
        /// Changes are filtered mostly by the per-field checks in the Set...Payload callers. Here
        /// an id is updated only if it was seeded in the constructor, and ConfigurationChangedEvent
        /// and the log carry the new value.
        /// </summary>
        private void UpdateConfiguration(ConfigurationId id, object value)
        {
            if (_configuration.ContainsKey(id) && _configuration[id] != value)
            {
                _configuration[id] = value;

                // The cache keeps the list itself, but event handlers and the log receive a
                // string. Two data points become "[a, b]", where each item is the data point's
                // ToString.
                if (value?.GetType() == typeof(List<DataPoint>))
                {
                    List<DataPoint> dataPoints = (List<DataPoint>)value;
                    value = "[" + string.Join(", ", dataPoints) + "]";
                }

                ConfigurationChangedEvent?.Invoke(this, new ConfigurationChangedEventArgs { Id = id, Value = value });

                Log.Information("LM: {id}, Id {configId}, Value {value}", Id, id, value);
            }
        }

        /// <summary>
        /// Called for a config message from the device and after SendConfiguration succeeds. It
        /// compares each field with the cached payload, raises an update only for fields that
        /// differ, and then keeps the new payload as the cache.
        /// </summary>
        private void SetConfigurationPayload(ConfigPayload configurationPayload)
        {
            if (configurationPayload.dataDisplay != _configPayload.dataDisplay)
            {
                UpdateConfiguration(ConfigurationId.DataDisplay, configurationPayload.dataDisplay);
            }

            if (configurationPayload.distanceUnits != _configPayload.distanceUnits)
            {
                UpdateConfiguration(ConfigurationId.DistanceUnits, configurationPayload.distanceUnits);
            }

            if (configurationPayload.speedUnits != _configPayload.speedUnits)
            {
                UpdateConfiguration(ConfigurationId.SpeedUnits, configurationPayload.speedUnits);
            }

            if (configurationPayload.apexUnits != _configPayload.apexUnits)
            {
                UpdateConfiguration(ConfigurationId.ApexUnits, configurationPayload.apexUnits);
            }

            if (configurationPayload.videoRecordingEnabled != _configPayload.videoRecordingEnabled)
            {
                UpdateConfiguration(ConfigurationId.VideoRecordingEnabled, configurationPayload.videoRecordingEnabled);
            }

            if (configurationPayload.screenLayout != _configPayload.screenLayout)
            {
                UpdateConfiguration(ConfigurationId.ScreenLayout, configurationPayload.screenLayout);
            }

            if (configurationPayload.normalizationEnabled != _configPayload.normalizationEnabled)
            {
                UpdateConfiguration(ConfigurationId.NormalizationEnabled, configurationPayload.normalizationEnabled);
            }

            if (configurationPayload.normalizationElevation != _configPayload.normalizationElevation)
            {
                UpdateConfiguration(ConfigurationId.NormalizationElevation, configurationPayload.normalizationElevation);
            }

            if (configurationPayload.normalizationTemperature != _configPayload.normalizationTemperature)
            {
                UpdateConfiguration(ConfigurationId.NormalizationTemperature, configurationPayload.normalizationTemperature);
            }

            if (configurationPayload.normalizationIndoorBallType != _configPayload.normalizationIndoorBallType)
            {
                UpdateConfiguration(ConfigurationId.NormalizationIndoorBallType, configurationPayload.normalizationIndoorBallType);
            }

            if (configurationPayload.normalizationOutdoorBallType != _configPayload.normalizationOutdoorBallType)
            {
                UpdateConfiguration(ConfigurationId.NormalizationOutdoorBallType, configurationPayload.normalizationOutdoorBallType);
            }

            if (configurationPayload.elevationUnits != _configPayload.elevationUnits)
            {
                UpdateConfiguration(ConfigurationId.ElevationUnits, configurationPayload.elevationUnits);
            }

            if (configurationPayload.temperatureUnits != _configPayload.temperatureUnits)
            {
                UpdateConfiguration(ConfigurationId.TemperatureUnits, configurationPayload.temperatureUnits);
            }

            // The incoming object becomes the cache itself rather than a copy, so
            // SetConfiguration's copy constructor reads from whatever payload was last received or
            // sent.
            _configPayload = configurationPayload;
        }

        /// <summary>
        /// Only location and altitude feed the configuration cache. The active flag set by
        /// setSessionActive is carried in the payload but raises no change event.
        /// </summary>
        private void SetSessionPayload(SessionPayload payload)
        {
            if (payload.location != _sessionPayload.location)
            {
                UpdateConfiguration(ConfigurationId.Location, payload.location);
            }

            if (payload.altitude != _sessionPayload.altitude)
            {
                UpdateConfiguration(ConfigurationId.Altitude, payload.altitude);
            }

            _sessionPayload = payload;
        }

        private void SetEnvironmentPayload(EnvironmentPayload payload)
        {
            if (payload.temperature != _environmentPayload.temperature)
            {
                UpdateConfiguration(ConfigurationId.Temperature, payload.temperature);
            }

            if (payload.atmosphericPressure != _environmentPayload.atmosphericPressure)
            {
                UpdateConfiguration(ConfigurationId.AtmosphericPressure, payload.atmosphericPressure);
            }

            if (payload.windX != _environmentPayload.windX)
            {
                UpdateConfiguration(ConfigurationId.WindX, payload.windX);
            }

            if (payload.windY != _environmentPayload.windY)
            {
                UpdateConfiguration(ConfigurationId.WindY, payload.windY);
            }

            if (payload.windZ != _environmentPayload.windZ)
            {
                UpdateConfiguration(ConfigurationId.WindZ, payload.windZ);
            }

            _environmentPayload = payload;
        }

        /// <summary>
        /// Only play mode, hidden data points and normalized display are compared. Power state and
        /// BLE settings sent through SendCommand update the cached payload without raising any
        /// event.
        /// </summary>
        private void SetCommandPayload(CommandPayload payload)
        {
            if (payload.playMode != _commandPayload.playMode)
            {
                UpdateConfiguration(ConfigurationId.PlayMode, payload.playMode);
            }

            if (payload.dataPointsHidden != _commandPayload.dataPointsHidden)
            {
                UpdateConfiguration(ConfigurationId.DataPointsHidden, payload.dataPointsHidden);
            }

            if (payload.displayNormalizedData != _commandPayload.displayNormalizedData)
            {
                UpdateConfiguration(ConfigurationId.DisplayNormalizedData, payload.displayNormalizedData);
            }

            _commandPayload = payload;
        }

        /// <summary>
        /// There is one overload per message type, each passing its own static type to
        /// JsonSerializer.Serialize. Every message goes out as one complete text frame.
        /// </summary>
        private async Task SendMessage(Message message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(TestMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(ConfigMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(ClubMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(SessionMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(EnvironmentMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task SendMessage(CommandMessage message)
        {
            Log.Debug("Sending {@message}", message);

            var stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));

            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        /// <summary>
        /// The heartbeat overload is the only one that does not log, so pings sent every interval
        /// stay out of the debug log.
        /// </summary>
        private async Task SendMessage(HeartbeatMessage message)
        {
            string stringMessage = JsonSerializer.Serialize(message, _options);
            var bytesMessage = new ArraySegment<byte>(Encoding.UTF8.GetBytes(stringMessage));
            await _socket.SendAsync(bytesMessage, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        /// <summary>
        /// Sends the complete config payload and, only after SendAsync completes, updates the cache
        /// and raises change events. The cache therefore reflects what was sent, not a device
        /// acknowledgement. A failed send is logged and rethrown with the cache unchanged.
        /// </summary>
        private async Task SendConfiguration(ConfigPayload payload)
        {
            var message = new ConfigMessage
            {
                messageType = MessageType.SetConfig,
                payload = payload
            };
            try
            {
                await SendMessage(message);
                SetConfigurationPayload(payload);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Set Config message");
                throw;
            }
        }

        /// <summary>
        /// Same send-then-cache pattern as SendConfiguration, applied to the session payload.
        /// </summary>
        private async Task SendSession(SessionPayload payload)
        {
            SessionMessage msg = new SessionMessage
            {
                messageType = MessageType.SetSession,
                payload = payload
            };

            try
            {
                await SendMessage(msg);
                SetSessionPayload(payload);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Set Session message");
                throw;
            }
        }

        /// <summary>
        /// Same send-then-cache pattern for the environment payload. Its failure is logged with the
        /// same text as a session failure.
        /// </summary>
        private async Task SendEnvironment(EnvironmentPayload payload)
        {
            EnvironmentMessage msg = new EnvironmentMessage
            {
                messageType = MessageType.SetEnvironment,
                payload = payload
            };

            try
            {
                await SendMessage(msg);
                SetEnvironmentPayload(payload);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Set Session message");
                throw;
            }
        }

        /// <summary>
        /// Same send-then-cache pattern for commands. SetPowerState and SetAllowBLEConnections use
        /// this path too.
        /// </summary>
        private async Task SendCommand(CommandPayload payload)
        {
            var message = new CommandMessage
            {
                messageType = MessageType.Command,
                payload = payload
            };

            try
            {
                await SendMessage(message);
                SetCommandPayload(payload);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Command Message");
                throw;
            }
        }

        /// <summary>
        /// The get requests only send. Each reply arrives later through Receive, and the matching
        /// update method applies it.
        /// </summary>
        private async Task SendGetStatus()
        {
            var message = new Message
            {
                messageType = MessageType.GetStatus
            };

            await SendMessage(message);
        }

        private async Task SendGetConfiguration()
        {
            var message = new Message
            {
                messageType = MessageType.GetConfig
            };

            await SendMessage(message);
        }

        private async Task SendGetDeviceInformation()
        {
            var message = new Message
            {
                messageType = MessageType.GetDeviceInformation
            };

            await SendMessage(message);
        }

        private async Task SendGetClub()
        {
            var message = new Message
            {
                messageType = MessageType.GetClub
            };

            await SendMessage(message);
        }

        private async Task SendGetBattery()
        {
            var message = new Message
            {
                messageType = MessageType.GetBattery
            };

            await SendMessage(message);
        }

        private async Task SendGetHeartbeatConfig()
        {
            var message = new Message
            {
                messageType = MessageType.GetHeartbeatConfig
            };

            await SendMessage(message);
        }

        /// <summary>
        /// After a successful send the club is written straight into the cache, without
        /// UpdateConfiguration, so no ConfigurationChangedEvent fires until the device reports its
        /// club.
        /// </summary>
        private async Task SendSetClub(Club club)
        {
            var message = new ClubMessage
            {
                messageType = MessageType.SetClub,
                payload = new ClubPayload
                {
                    club = club
                }
            };

            try
            {
                await SendMessage(message);
                _configuration[ConfigurationId.Club] = club;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Set Club message");
                throw;
            }
        }

        /// <summary>
        /// Sends a test message with the given text and rethrows after logging if the send fails.
        /// Nothing in the shown code calls it.
        /// </summary>
        private async Task SendTest(string test)
        {
            var message = new TestMessage
            {
                messageType = MessageType.Test,
                payload = new TestPayload
                {
                    test = test
                }
            };

            try
            {
                await SendMessage(message);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send Test message");
                throw;
            }
        }

        /// <summary>
        /// Checks that the exact runtime type of value matches the id, then routes it to the
        /// payload it belongs to: session, club, config, environment or command. A wrong type or an
        /// unsupported id throws a plain Exception before anything is sent.
        /// </summary>
        public async Task SetConfiguration(ConfigurationId id, object value)
        {
            switch (id)
            {
                case ConfigurationId.AutoArm:
                    // The type checks use GetType with ==, so a null value throws
                    // NullReferenceException here and in every other case, and a type has to match
                    // exactly.
                    if (value.GetType() == typeof(bool))
                    {
                        if ((bool)value == false)
                        {
                            Log.Warning("LM: {id}, Attempted to disable autoarm", Id);
                            throw new Exception("Disabling auto arm not currently supported");
                        }

                        // Only true reaches this point, so setting AutoArm marks the session
                        // active. The cached AutoArm value itself stays true.
                        await setSessionActive((bool)value);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, AutoArm value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }

                    break;
                case ConfigurationId.Club:
                    if (value.GetType() == typeof(Club))
                    {
                        Log.Information("LM: {id}, Setting club to {1}", Id, value);
                        await SendSetClub((Club)value);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Club value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.DataDisplay:
                    if (value.GetType() == typeof(DataDisplay))
                    {
                        Log.Information("LM: {id}, Setting data display to {1}", Id, value);
                        // Copying the cached payload keeps every other config field at its last
                        // known value while only dataDisplay changes. The same copy-modify-send
                        // pattern is used by every config, session, environment and command case
                        // below.
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.dataDisplay = (DataDisplay)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id, Data display value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.DistanceUnits:
                    if (value.GetType() == typeof(DistanceUnits))
                    {
                        Log.Information("LM: {id}, Setting distance units to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.distanceUnits = (DistanceUnits)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Distance units value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.SpeedUnits:
                    if (value.GetType() == typeof(SpeedUnits))
                    {
                        Log.Information("LM: {id}, Setting speed units to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.speedUnits = (SpeedUnits)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Speed units value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.ApexUnits:
                    // Apex units share the DistanceUnits type, so this case accepts a
                    // DistanceUnits value and not one of a separate unit type.
                    if (value.GetType() == typeof(DistanceUnits))
                    {
                        Log.Information("LM: {id}, Setting apex units to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.apexUnits = (DistanceUnits)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Apex units value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.VideoRecordingEnabled:
                    if (value.GetType() == typeof(Boolean))
                    {
                        Log.Information("LM: {id}, Setting video recording enabled to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.videoRecordingEnabled = (Boolean)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Video recording value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.Location:
                    if (value.GetType() == typeof(Location))
                    {
                        Log.Information("LM: {id}, Setting location to {location}", Id, value);
                        SessionPayload session = new SessionPayload(_sessionPayload);
                        session.location = (Location)value;
                        await SendSession(session);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Location value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.Altitude:

                    // Float, int and double are accepted and stored as double, so an int 250 is
                    // sent as 250.0. Long and decimal fail the check and throw.
                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        Log.Information("LM: {id}, Setting altitude to {altitude}", Id, value);
                        SessionPayload session = new SessionPayload(_sessionPayload);
                        session.altitude = Convert.ToDouble(value);
                        await SendSession(session);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Altitude value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.Temperature:

                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempValEnv = Convert.ToDouble(value);
                        Log.Information("LM: {id}, Setting temperature to {temperature}", Id, tempValEnv);
                        EnvironmentPayload env = new EnvironmentPayload(_environmentPayload);
                        env.temperature = tempValEnv;
                        await SendEnvironment(env);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Temperature value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.AtmosphericPressure:

                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempValEnv = Convert.ToDouble(value);
                        Log.Information("LM: {id}, Setting atmospheric pressure to {pressure}", Id, tempValEnv);
                        EnvironmentPayload env = new EnvironmentPayload(_environmentPayload);
                        env.atmosphericPressure = tempValEnv;
                        await SendEnvironment(env);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Atmospheric pressure value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.WindX:

                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempValEnv = Convert.ToDouble(value);
                        Log.Information("LM: {id}, Setting wind x to {windX}", Id, tempValEnv);
                        EnvironmentPayload env = new EnvironmentPayload(_environmentPayload);
                        env.windX = tempValEnv;
                        await SendEnvironment(env);
                    }
                    else
                    {
                        Log.Warning("LM: {id},  Wind X value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.WindY:

                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempValEnv = Convert.ToDouble(value);
                        Log.Information("LM: {id}, Setting wind y to {windY}", Id, tempValEnv);
                        EnvironmentPayload env = new EnvironmentPayload(_environmentPayload);
                        env.windY = tempValEnv;
                        await SendEnvironment(env);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Wind Y value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.WindZ:

                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempValEnv = Convert.ToDouble(value);
                        Log.Information("LM: {id}, Setting wind z to {windZ}", Id, tempValEnv);
                        EnvironmentPayload env = new EnvironmentPayload(_environmentPayload);
                        env.windZ = tempValEnv;
                        await SendEnvironment(env);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Wind z value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.ScreenLayout:
                    // The list instance is placed in the payload as is, so later changes to the
                    // caller's list also show in the cached payload after a successful send.
                    if (value.GetType() == typeof(List<DataPoint>))
                    {
                        List<DataPoint> dataPoints = (List<DataPoint>)value;
                        Log.Information("LM: {id}, Setting screen layout to {layout}", Id, value);
                        ConfigPayload newConfigPayload = new ConfigPayload(_configPayload);
                        newConfigPayload.screenLayout = dataPoints;
                        await SendConfiguration(newConfigPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {id}, Screen layout value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.NormalizationElevation:
                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempVal = Convert.ToDouble(value);
                        Log.Information("LM: {0}, Setting normalization elevation to {1}", Id, tempVal);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.normalizationElevation = tempVal;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Normalization elevation value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.NormalizationTemperature:
                    if (value.GetType() == typeof(Single) || value.GetType() == typeof(int) || value.GetType() == typeof(Double))
                    {
                        double tempVal = Convert.ToDouble(value);
                        Log.Information("LM: {0}, Setting normalization temperature to {1}", Id, tempVal);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.normalizationTemperature = tempVal;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Normalization temperature value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.NormalizationIndoorBallType:
                    if (value.GetType() == typeof(BallType))
                    {
                        Log.Information("LM: {0}, Setting indoor normalization ball type to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.normalizationIndoorBallType = (BallType)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Indoor normalization ball type value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.NormalizationOutdoorBallType:
                    if (value.GetType() == typeof(BallType))
                    {
                        Log.Information("LM: {0}, Setting outdoor normalization ball type to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.normalizationOutdoorBallType = (BallType)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Outdoor normalization ball type value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.PlayMode:
                    if (value.GetType() == typeof(PlayMode))
                    {
                        // Any play mode other than Normal marks the session so that Disconnect
                        // later sends a Normal play mode command.
                        if ((PlayMode)value != PlayMode.Normal)
                        {
                            _playmodeChanged = true;
                        }
                        Log.Information("LM: {0}, Setting play mode to {1}", Id, value);
                        CommandPayload sendPayload = new CommandPayload(_commandPayload);
                        sendPayload.playMode = (PlayMode)value;
                        await SendCommand(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Play mode value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.DataPointsHidden:
                    if (value.GetType() == typeof(bool))
                    {
                        Log.Information("LM: {0}, Setting data points hidden to {1}", Id, value);
                        CommandPayload sendPayload = new CommandPayload(_commandPayload);
                        sendPayload.dataPointsHidden = (bool)value;
                        await SendCommand(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Data points hidden value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.DisplayNormalizedData:
                    if (value.GetType() == typeof(bool))
                    {
                        Log.Information("LM: {0}, Setting display normalized data display to {1}", Id, value);
                        CommandPayload sendPayload = new CommandPayload(_commandPayload);
                        sendPayload.displayNormalizedData = (bool)value;
                        await SendCommand(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Display normalized value value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.NormalizationEnabled:
                    if (value.GetType() == typeof(bool))
                    {
                        Log.Information("LM: {0}, Setting normalization enabled to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.normalizationEnabled = (bool)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Normalization Enabled value type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.ElevationUnits:
                    // Elevation units also use DistanceUnits, like apex units.
                    if (value.GetType() == typeof(DistanceUnits))
                    {
                        Log.Information("LM: {0}, Setting elevation units to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.elevationUnits = (DistanceUnits)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Elevation units type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                case ConfigurationId.TemperatureUnits:
                    if (value.GetType() == typeof(TemperatureUnits))
                    {
                        Log.Information("LM: {0}, Setting temperature units to {1}", Id, value);
                        ConfigPayload sendPayload = new ConfigPayload(_configPayload);
                        sendPayload.temperatureUnits = (TemperatureUnits)value;
                        await SendConfiguration(sendPayload);
                    }
                    else
                    {
                        Log.Warning("LM: {0}, Temperature units type incorrect", Id);
                        throw new Exception("Incorrect value type");
                    }
                    break;
                // Every id seeded into the cache has a case above. Any other ConfigurationId value
                // ends up here.
                default:
                    Log.Warning("LM: {0}, Set ID {1} not supported", Id, id);
                    throw new Exception("ID not supported");
            }
        }

        /// <summary>
        /// Answers from the local cache without contacting the device and returns an
        /// already-completed task. An id that was not seeded throws synchronously rather than
        /// returning a faulted task.
        /// </summary>
        public Task<object> GetConfiguration(ConfigurationId id)
        {
            object result = null;

            if (_configuration.ContainsKey(id))
            {
                result = _configuration[id];
            }
            else
            {
                Log.Warning("LM: {id}, Get ID {configId} not supported", Id, id);
                throw new Exception("ID not supported");
            }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Only logs. Arming has no separate message here, and AutoArm is handled through the
        /// session's active flag.
        /// </summary>
        public Task Arm()
        {
            Log.Information("LM: {id}, Armed", Id);

            return Task.CompletedTask;
        }

	 /// <summary>
	 /// Requires the point_cloud_access group before making any request. It then fetches the shot's
	 /// point cloud as JSON over HTTPS from RestUrl with the bearer token and converts it into a
	 /// PointCloud.
	 /// </summary>
	 public async Task<PointCloud> GetPointCloud(string shotId)
        {
            if (!Authentication.Groups.Contains("point_cloud_access"))
            {
                Log.Error("User accountId does not have permission to pull point cloud");
                throw new NotAuthorizedException("User not authorized to access shot pointcloud");
            }
            PointCloud pointCloudMessage;
            try
            {
                
                using (var httpClient = new HttpClient())
                {
                    var accessToken = string.Format("Bearer {0}", Authentication.AccessToken);
                    // The shot id is inserted into the query string as given, without escaping.
                    var requestURI = string.Format("https://{0}/api/v1/shotPointCloud?id={1}", RestUrl, shotId);
                    httpClient.DefaultRequestHeaders.Add("Authorization", accessToken);
                    var pointCloudJson = await httpClient.GetStringAsync(requestURI);
                    var pointCloudPayload = JsonSerializer.Deserialize<PointCloudPayload>(pointCloudJson, _options);
                    pointCloudMessage = formatReceivedPointCloud(pointCloudPayload);
                    Log.Information("Received Point Cloud: {0}", pointCloudMessage);
                }
                
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not send GET PointCloud message");
                throw;
            }
            return pointCloudMessage;
        }
        
        /// <summary>
        /// Copies each point's offset and coordinates into a new list in the order received and
        /// passes the timestamp string through. A payload whose points list is null makes the
        /// foreach throw NullReferenceException.
        /// </summary>
        public PointCloud formatReceivedPointCloud(PointCloudPayload pointCloudPayload){
            PointCloud pointCloud = new PointCloud();
            List<PointCloudPoint> pointCloudPoints = new List<PointCloudPoint>();
            foreach(PointCloudPointMessage pts in pointCloudPayload.points){
                PointCloudPoint pt = new PointCloudPoint(){
                    Offset = pts.offset,
                    X = pts.x,
                    Y = pts.y,
                    Z = pts.z
                };
                pointCloudPoints.Add(pt);
            }
            pointCloud.Points = pointCloudPoints;
            pointCloud.Timestamp = pointCloudPayload.timestamp;
            return pointCloud;
        }

        /// <summary>
        /// Requires the shot_video_access group. It then returns the response body stream for the
        /// shot video, which the caller reads and disposes.
        /// </summary>
        public async Task<Stream> GetShotVideo(string shotId)
        {
            if (!Authentication.Groups.Contains("shot_video_access"))
            {
                Log.Error("User accountId does not have permission to pull shot video");
                throw new NotAuthorizedException("User not authorized to pull shot video");
            }
            Stream stream;
            try
            {
                var httpClient = new HttpClient();
                var accessToken = string.Format("Bearer {0}", Authentication.AccessToken);
                var requestURI = string.Format("https://{0}/api/v1/shotVideo?id={1}", RestUrl, shotId);
                httpClient.DefaultRequestHeaders.Add("Authorization", accessToken);
                // GetStreamAsync returns once the response headers arrive. The video bytes are
                // read later from the returned stream.
                stream = await httpClient.GetStreamAsync(requestURI);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not send GET shotVideo message");
                throw;
            }
            return stream;
        }

        /// <summary>
        /// Sends a copy of the cached command payload with only the power state changed. No
        /// ConfigurationChangedEvent follows, because SetCommandPayload does not compare power
        /// state.
        /// </summary>
        public async Task SetPowerState(PowerState state)
        {
            Log.Information("LM: {0}, Setting power state to {1}", Id, state);
            CommandPayload sendPayload = new CommandPayload(_commandPayload);
            sendPayload.powerState = state;
            await SendCommand(sendPayload);
        }

        /// <summary>
        /// Shape of a status message payload. The four flags drive the asset-available events in
        /// UpdateStatus.
        /// </summary>
        internal class StatusPayload
        {
            public State state { get; set; }
            public bool newVideoAvailable { get; set; }
            public bool newProtobufAvailable { get; set; }
            public bool newPointCloudAvailable { get; set; }
            public bool newNormalizedPointCloudAvailable { get; set; }
        }

        /// <summary>
        /// Wire shape of one point-cloud point, as parsed from the REST response before conversion.
        /// </summary>
        internal class PointCloudPointMessage{
            public Int32 offset {get;set;}
            public double x {get;set;}
            public double y {get;set;}
            public double z {get;set;}
        }

        internal class PointCloudPayload {
            public List<PointCloudPointMessage> points {get;set;}
            public String timestamp {get;set;}
        }

        /// <summary>
        /// Copies the session payload, sets its active flag and sends it. Connect does not call
        /// this; it is reached from SetConfiguration(AutoArm, true) and from Disconnect, which
        /// passes false.
        /// </summary>
        internal async Task setSessionActive(bool value)
        {
            SessionPayload session = new SessionPayload(_sessionPayload);
            session.active = value;
            await SendSession(session);
            Log.Information("LM: {id}, Session set to: {1}", Id, value);
        }

        /// <summary>
        /// Builds a fresh command payload instead of copying the cached one, so every other command
        /// field goes out at its default. After the send that fresh payload becomes the cache, and
        /// any field it changes raises an event.
        /// </summary>
        internal async Task setPlaymodeNormal()
        {
            CommandPayload playMode = new CommandPayload();
            playMode.playMode = PlayMode.Normal;
            await SendCommand(playMode);
            Log.Information("LM: {id}, Playmode set to normal on disconnect", Id);
        }

        /// <summary>
        /// Local copy of a heartbeat payload, used to compare the device's values with the local
        /// ones and to read the pong text.
        /// </summary>
        internal class Heartbeat
        {
            public bool heartbeatEnabled;
            public string heartbeatPong;
            public int heartbeatInterval;
            public int heartbeatLimit;
        }

        /// <summary>
        /// Reconciles the device's heartbeat settings with the local ones and then sends a ping
        /// carrying the resulting values. A device reply that echoes those values with heartbeat
        /// enabled reaches the start branch of UpdateHeartbeatInformation, which starts the timers.
        /// </summary>
        private async Task negotiateHeartbeatConfig(Heartbeat heartbeatConfig)
        {
            Log.Information("Received heartbeat configuration different than local heartbeat configuration");
            // Both callers reach this point with _heartbeatEnabled false. The first caller checked
            // it, and the second called StopHeartbeat just before, so in practice the device's
            // interval and limit are taken.
            if (!_heartbeatEnabled || _heartbeatInterval == _heartbeatIntervalPrevious || _heartbeatLimit == _heartbeatLimitPrevious)
            {
                Log.Information("Updating heartbeat config with received values");
                SetHeartbeatInterval(heartbeatConfig.heartbeatInterval);
                SetHeartbeatLimit(heartbeatConfig.heartbeatLimit);
            }
            await SendHeartbeat();
        }

        /// <summary>
        /// Acts only on a new value. It records the old value as previous and marks the
        /// configuration as set. The running timers are not updated until the next StartHeartbeat.
        /// </summary>
        public void SetHeartbeatInterval(int interval)
        {
            if (interval != _heartbeatInterval)
            {
                _heartbeatConfigSet = true;
                _heartbeatIntervalPrevious = _heartbeatInterval;
                _heartbeatInterval = interval;
                Log.Information("Setting heartbeat interval to {0}", _heartbeatInterval);
            }
        }

        /// <summary>
        /// Same rule as SetHeartbeatInterval, applied to the number of missed pongs tolerated.
        /// </summary>
        public void SetHeartbeatLimit(int limit)
        {
            if (limit != _heartbeatLimit)
            {
                _heartbeatConfigSet = true;
                _heartbeatLimitPrevious = _heartbeatLimit;
                _heartbeatLimit = limit;
                Log.Information("Setting heartbeat limit to {0}", _heartbeatLimit);
            }
        }

        /// <summary>
        /// Sends early by a quarter of the interval, taking off at most 500 ms, and never goes
        /// below 500. For 2000: 2000 - 500 = 1500. For 1000: 1000 - 250 = 750. For 600: 600 - 150 =
        /// 450, raised to 500. For 0: 500.
        /// </summary>
        private int HeartbeatSendInterval
        {
            get
            {
                return Math.Max(minHeartbeatInverval, _heartbeatInterval - Math.Min(minHeartbeatInverval, _heartbeatInterval / 4));
            }
        }

        /// <summary>
        /// A quarter of the interval, with a floor of 500 ms. For 2000 it is 500, for 4000 it is
        /// 1000, and for 1000 it is 250 raised to 500.
        /// </summary>
        private int HeartbeatNonResponseInterval
        {
            get
            {
                return Math.Max(minHeartbeatInverval, _heartbeatInterval / 4);
            }
        }

        /// <summary>
        /// Called when a pong arrives. It stops the pending response timer so that ping is not
        /// counted as missed, and clears the miss count.
        /// </summary>
        private void ResetHeartbeatResponseTimer()
        {
            _heartbeatsMissed = 0;
            _heartbeatResponseTimer.Stop();
        }

        /// <summary>
        /// Recomputes both intervals from the current settings, so changes made by the setters take
        /// effect here. Only the send timer is started; each ping then starts the response timer.
        /// </summary>
        private void StartHeartbeat()
        {
            _heartbeatEnabled = true;
            _heartbeatsMissed = 0;
            _heartbeatSendTimer.Interval = HeartbeatSendInterval;
            _heartbeatResponseTimer.Interval = HeartbeatNonResponseInterval;
            _heartbeatSendTimer.Start();
        }

        /// <summary>
        /// Stops both timers. A send callback that is already awaiting its ping can still start
        /// them again when it resumes.
        /// </summary>
        private void StopHeartbeat()
        {
            _heartbeatEnabled = false;
            _heartbeatSendTimer.Stop();
            _heartbeatResponseTimer.Stop();
        }

        /// <summary>
        /// Each expiry counts one ping without a pong. With the default limit of 3, the third
        /// consecutive miss aborts the socket.
        /// </summary>
        private void _heartbeatResponseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _heartbeatsMissed++;
            Log.Warning("Missed heartbeat 'pong' response");
            if (_heartbeatsMissed >= _heartbeatLimit)
            {
                Log.Error("Connection unresponsive, number of missed heartbeats has exceeded limit. Cleaning up socket");
                StopHeartbeat();
                // Abort makes the pending ReceiveAsync throw. Receive turns that into a close
                // result, cleans up and raises the Disconnected state.
                _socket?.Abort();
            }
        }

        /// <summary>
        /// Runs on a timer thread. It waits for the ping to be sent, starts the response timer for
        /// that ping, then restarts the send timer, because neither timer repeats on its own.
        /// </summary>
        private async void _heartbeatSendTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await SendHeartbeat();
            _heartbeatResponseTimer.Start();
            _heartbeatSendTimer.Start();
        }

        /// <summary>
        /// Each ping carries the local interval and limit, so the device can compare them with its
        /// own. A send failure is only logged, so the timer loop continues and the missing pong is
        /// counted as a miss.
        /// </summary>
        private async Task SendHeartbeat()
        {
            HeartbeatMessage msg = new HeartbeatMessage
            {
                messageType = MessageType.Heartbeat,
                payload = new HeartbeatPayload
                {
                    heartbeatMessage = "ping",
                    heartbeatEnabled = true,
                    heartbeatInterval = _heartbeatInterval,
                    heartbeatLimit = _heartbeatLimit
                }
            };
            try
            {
                await SendMessage(msg);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not send heartbeat ping");
            }
        }

        /// <summary>
        /// Handles the device's heartbeat reply in two cases. When the heartbeat is stopped and the
        /// device has it enabled, it either starts the timers, if the values match, or negotiates.
        /// When running, a "pong" clears the response timer and renegotiates if the device's values
        /// changed. Any other combination is ignored.
        /// </summary>
        private async void UpdateHeartbeatInformation(HeartbeatPayload payload)
        {
            Heartbeat heartbeatConfig = new Heartbeat
            {
                heartbeatEnabled = payload.heartbeatEnabled,
                heartbeatPong = payload.heartbeatMessage,
                heartbeatInterval = payload.heartbeatInterval,
                heartbeatLimit = payload.heartbeatLimit
            };
            // Reached on the reply to the get request sent during Connect and on the reply to a
            // negotiation ping. Matching values start the heartbeat; different values go through
            // negotiation.
            if (!_heartbeatEnabled && heartbeatConfig.heartbeatEnabled)
            {
                if (heartbeatConfig.heartbeatInterval != _heartbeatInterval || heartbeatConfig.heartbeatLimit != _heartbeatLimit)
                {
                    Log.Information("Negotiating heartbeat");
                    await negotiateHeartbeatConfig(heartbeatConfig);
                }
                else
                {
                    Log.Information("Starting heartbeat");
                    StartHeartbeat();
                }

            }
            else if (_heartbeatEnabled && heartbeatConfig.heartbeatPong == "pong")
            {
                // If a pong carries different values, the timers are stopped and negotiation runs.
                // The reset below still clears the miss count, and the heartbeat stays stopped
                // until a later reply reaches the start branch.
                if (heartbeatConfig.heartbeatInterval != _heartbeatInterval || heartbeatConfig.heartbeatLimit != _heartbeatLimit)
                {
                    Log.Information("Renegotiating heartbeat");
                    StopHeartbeat();
                    await negotiateHeartbeatConfig(heartbeatConfig);
                }
                // A nonzero miss count here means at least one earlier ping went unanswered before
                // this pong arrived.
                if (_heartbeatsMissed > 0)
                {
                    Log.Information("Heartbeats Resumed");
                }
                ResetHeartbeatResponseTimer();
            }
        }

        /// <summary>
        /// Requires the exclusive_client group. It then sends a copy of the cached command payload
        /// with only the BLE flag changed. No configuration event follows, because that flag is not
        /// compared.
        /// </summary>
        public async Task SetAllowBLEConnections(bool allowBLEConnections)
        {
            if (!Authentication.Groups.Contains("exclusive_client"))
            {
                Log.Error("User accountId does not have permission to toggle BLE advertising on LM");
                throw new NotAuthorizedException("User not authorized to toggle BLE advertising on LM");
            }
            Log.Information("LM: {0}, Setting advertise BLE connections on LM to {1}", Id, allowBLEConnections);
            CommandPayload sendPayload = new CommandPayload(_commandPayload);
            sendPayload.bleEnabled = allowBLEConnections;
            await SendCommand(sendPayload);
        }
    }
}
