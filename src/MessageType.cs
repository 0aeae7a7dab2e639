/*
 * Numbers every launch monitor message from 0 to 19, with most requests paired by name with a
 * reply: GetClub with Club, GetConfig with Config, GetStatus with Status, GetShotData with
 * ShotData, GetBattery with Battery, and GetDeviceInformation with DeviceInformation. Values are
 * assigned explicitly, so reordering members keeps each number, but editing a value changes what
 * that member maps to.
 */
namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A launch monitor message.
    /// </summary>
    internal enum MessageType
    {
        /// <summary>
        ///  A command to select a club.
        /// </summary>
        SetClub = 0,

        /// <summary>
        /// A command to retrieve the selected club.
        /// </summary>
        GetClub = 1,

        /// <summary>
        /// The launch monitor selected club.
        /// </summary>
        Club = 2,

        /// <summary>
        ///  A command to write a configuration value.
        /// </summary>
        SetConfig = 3,

        /// <summary>
        /// A command to read a configuration value.
        /// </summary>
        GetConfig = 4,

        /// <summary>
        /// A configuration value.
        /// </summary>
        Config = 5,

        /// <summary>
        ///  A command to set environment parameters.
        /// </summary>
        SetEnvironment = 6,

        /// <summary>
        /// A command to start or end a practice session.
        /// </summary>
        SetSession = 7,

        /// <summary>
        ///  A command to take the launch monitor from its ready state to its ready-ball-found state.
        /// </summary>
        Command = 8,
        /// <summary>
        /// The request paired with Status, value 10.
        /// </summary>
        GetStatus = 9,

        /// <summary>
        /// The launch monitor status.
        /// </summary>
        Status = 10,

        /// <summary>
        ///  A command to request the most recent shot data.
        /// </summary>
        GetShotData = 11,

        /// <summary>
        /// The shot data.
        /// </summary>
        ShotData = 12,

        /// <summary>
        ///  A command to request battery level and charging state.
        /// </summary>
        GetBattery = 13,

        /// <summary>
        /// The device battery level and charging state.
        /// </summary>
        Battery = 14,

        /// <summary>
        /// The request paired with DeviceInformation at 16; Test follows at 17.
        /// </summary>
        GetDeviceInformation = 15,
        DeviceInformation = 16,
        Test = 17,

        /// <summary>
        /// A command to send a heartbeat
        /// </summary>
        Heartbeat = 18,

        /// <summary>
        /// A command to request the heartbeat configurations.
        /// </summary>
        GetHeartbeatConfig = 19
    }
}
