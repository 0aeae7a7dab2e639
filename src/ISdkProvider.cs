/*
 * Defines the provider contract: Initialize authenticates, then devices are discovered on the
 * network or built from an identifier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EltaZa.LaunchMonitor
{
    public interface ISdkProvider
    {
        Task Initialize(string accountId, string accountKey);
        Task<IReadOnlyList<IDevice>> FindDevicesAsync();
        Task<IDevice> FindDeviceAsync(string identifier);
        IDevice UseDevice(string identifier);
        IAuthorization Authorization { get; }
        void SetUsbDiscoveryIp(string ip);
    }
}
