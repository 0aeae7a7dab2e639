/*
 * Device settings as they travel on the wire, with property names matching the JSON keys: data
 * display, units for distance, speed, apex, elevation and temperature, video recording, screen
 * layout, and the conditions used for normalization. Apex and elevation units reuse the
 * DistanceUnits enum. The copy constructor fills a new instance field by field from another
 * payload.
 */
using System.Collections.Generic;

namespace EltaZa.LaunchMonitor
{
    internal class ConfigPayload
    {
        public DataDisplay dataDisplay { get; set; }
        public DistanceUnits distanceUnits { get; set; }
        public SpeedUnits speedUnits { get; set; }
        public DistanceUnits apexUnits { get; set; }
        public bool videoRecordingEnabled { get; set; }
        public List<DataPoint> screenLayout { get; set; }
        public bool normalizationEnabled { get; set; }
        public double normalizationElevation { get; set; }
        public double normalizationTemperature { get; set; }
        public BallType normalizationIndoorBallType { get; set; }
        public BallType normalizationOutdoorBallType { get; set; }
        public DistanceUnits elevationUnits { get; set; }
        public TemperatureUnits temperatureUnits { get; set; }

        public ConfigPayload()
        {
        }

        public ConfigPayload(ConfigPayload other)
        {
            dataDisplay = other.dataDisplay;
            distanceUnits = other.distanceUnits;
            speedUnits = other.speedUnits;
            apexUnits = other.apexUnits;
            videoRecordingEnabled = other.videoRecordingEnabled;
            // Only the list reference is copied, so the copy and its source share one screenLayout
            // list. Adding to or removing from one list changes the other.
            screenLayout = other.screenLayout;
            normalizationEnabled = other.normalizationEnabled;
            normalizationElevation = other.normalizationElevation;
            normalizationTemperature = other.normalizationTemperature;
            normalizationIndoorBallType = other.normalizationIndoorBallType;
            normalizationOutdoorBallType = other.normalizationOutdoorBallType;
            elevationUnits = other.elevationUnits;
            temperatureUnits = other.temperatureUnits;
        }
    }
}
