namespace EltaZa.LaunchMonitor
{
    /// <summary>
    /// A device configuration identifier.
    /// </summary>
    public enum ConfigurationId
    {
        /// <summary>
        /// Auto arm setting.
        /// </summary>
        AutoArm,

        /// <summary>
        /// The selected club.
        /// </summary>
        Club,

        /// <summary>
        /// The device data display setting.
        /// </summary>
        DataDisplay,

        /// <summary>
        /// The current distance unit setting.
        /// </summary>
        DistanceUnits,

        /// <summary>
        /// The current speed unit setting.
        /// </summary>
        SpeedUnits,

        /// <summary>
        /// The current apex unit setting.
        /// </summary>
        ApexUnits,

        /// <summary>
        /// The video recording enabled state.
        /// </summary>
        VideoRecordingEnabled,

        /// <summary>
        /// The current location type.
        /// </summary>
        Location,

        /// <summary>
        /// The current altitude, in feet.
        /// </summary>
        Altitude,

        /// <summary>
        /// The current temperature, in degrees Fahrenheit.
        /// </summary>
        Temperature,

        /// <summary>
        /// The current atmospheric pressure, in inches Mercury. 
        /// </summary>
        AtmosphericPressure,

        /// <summary>
        /// The current wind speed component in the X axis, in miles per hour.
        /// </summary>
        WindX,

        /// <summary>
        /// The current wind speed component in the Y axis, in miles per hour.
        /// </summary>
        WindY,

        /// <summary>
        /// The current wind speed component in the Z axis, in miles per hour.
        /// </summary>
        WindZ,

        /// <summary>
        /// The current data screen layout.
        /// </summary>
        ScreenLayout,

        /// <summary>
        /// Site elevation used for normalization, in feet.
        /// </summary>
        NormalizationElevation,

        /// <summary>
        /// Site temperature used for normalization, in degrees Fahrenheit.
        /// </summary>
        NormalizationTemperature,

        /// <summary>
        /// Indoor ball type used for normalization.
        /// </summary>
        NormalizationIndoorBallType,

        /// <summary>
        /// Outdoor ball type used for normalization.
        /// </summary>
        NormalizationOutdoorBallType,

        /// <summary>
        /// Active play mode.
        /// </summary>
        PlayMode,

        /// <summary>
        /// Configure enabled data points in next shot data.
        /// </summary>
        DataPointsHidden,

        /// <summary>
        /// The display normalized data state.
        /// </summary>
        DisplayNormalizedData,

        /// <summary>
        /// Normalization enabled state.
        /// </summary>
        NormalizationEnabled,

        /// <summary>
        /// The current elevation unit setting.
        /// </summary>
        ElevationUnits,

        /// <summary>
        /// The current temperature unit setting.
        /// </summary>
        TemperatureUnits
    }
}
