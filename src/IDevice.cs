/*
 * Defines the contract for one launch monitor. Events report shots, state, configuration, battery,
 * and available video, point-cloud and protobuf data. Async methods connect, arm, read and write
 * settings by ConfigurationId, and fetch point clouds and video by shot id.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace EltaZa.LaunchMonitor
{
    public interface IDevice
    {
        event EventHandler<ShotEventArgs> ShotEvent;
        event EventHandler<StateChangedEventArgs> StateChangedEvent;
        event EventHandler<ConfigurationChangedEventArgs> ConfigurationChangedEvent;
        event EventHandler<VideoAvailableEventArgs> VideoAvailableEvent;
        event EventHandler<PointCloudAvailableEventArgs> PointCloudAvailableEvent;
        event EventHandler<NormalizedPointCloudAvailableEventArgs> NormalizedPointCloudAvailableEvent;
        event EventHandler<ProtobufAvailableEventArgs> ProtobufAvailableEvent;
        event EventHandler<BatteryStateChangedEventArgs> BatteryStateChanged;


        string Id { get; }
        bool UsbConnected { get; }
        DeviceInformation DeviceInformation { get; }
        BatteryState BatteryState { get; }
        /// <summary>
        /// Both flags default to false, so USB or direct-IP connection is chosen only when the
        /// caller asks for it.
        /// </summary>
        Task Connect(bool useUsbConnection = false, bool useDirectIPConnection = false);
        Task Disconnect();
        Task Arm();
        State State { get; }
        /// <summary>
        /// Values travel as object, so the type each ConfigurationId expects is left to the
        /// implementation.
        /// </summary>
        Task SetConfiguration(ConfigurationId id, object value);
        Task<object> GetConfiguration(ConfigurationId id);
        Task<PointCloud> GetPointCloud(string shotId);
        Task<Stream> GetShotVideo(string shotId);
        Task SetPowerState(PowerState state);
        void SetHeartbeatInterval(int interval);
        void SetHeartbeatLimit(int limit);
        Task SetAllowBLEConnections(bool enabled);
    }
}
