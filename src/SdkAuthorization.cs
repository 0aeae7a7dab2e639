/*
 * Turns an account's group names into four boolean claims, exposed read-only through Claims. The
 * group-list constructor decides every claim at once, while the parameterless constructor leaves
 * the claim map empty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Serilog;

namespace EltaZa.LaunchMonitor
{
    internal class SdkAuthorization : IAuthorization
    {
        private Dictionary<string, object> _claims = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public SdkAuthorization()
        {
        }

        /// <summary>
        /// Each claim key is added exactly once: true if its group name is in the list, false
        /// otherwise, so all four keys exist afterward. For example, groups streaming_client and
        /// shot_video_access set AllowDeviceAccess and AllowShotVideoAccess to true and the other
        /// two to false. A null list throws on the first Contains.
        /// </summary>
        public SdkAuthorization(List<string> groups)
        {
            if ( groups.Contains("streaming_client") )
            {
                _claims.Add("AllowDeviceAccess", true);
            }
            else
            {
                _claims.Add("AllowDeviceAccess", false);
            }

            if (groups.Contains("point_cloud_access"))
            {
                _claims.Add("AllowPointCloudAccess", true);
                Log.Information("User has permission to pull shot pointcloud");
            }
            else
            {
                _claims.Add("AllowPointCloudAccess", false);
            }

            if (groups.Contains("shot_video_access"))
            {
                _claims.Add("AllowShotVideoAccess", true);
                Log.Information("User has permission to pull shot video");
            }
            else
            {
                _claims.Add("AllowShotVideoAccess", false);
            }

            if (groups.Contains("exclusive_client"))
            {
                _claims.Add("AllowSetBLEConnectionsAccess", true);
                Log.Information("User has permission to set BLE connections on LM");
            }
            else
            {
                _claims.Add("AllowSetBLEConnectionsAccess", false);
            }
        }

        public bool IsAuthorized
        {
            get => true;
        }

        /// <summary>
        /// Hands out the same map typed as read-only, and nothing in this class changes it after
        /// construction.
        /// </summary>
        public IReadOnlyDictionary<string, object> Claims
        {
            get
            {
                return _claims;
            }
        }
    }
}
