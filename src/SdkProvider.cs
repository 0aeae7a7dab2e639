/*
 * Finds launch monitors by resolving a fixed mDNS service type and turning each response into a
 * device keyed by an fsg_ id, with its connect, REST and direct addresses. UseDevice builds a
 * device from an identifier alone, without any lookup. _devices holds the latest scan and is
 * replaced on every FindDevicesAsync or FindDeviceAsync call. Initialize swaps in an authorization
 * built from the account's groups. The USB discovery IP from SetUsbDiscoveryIp is shared by
 * discovery and UseDevice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using Zeroconf;
using System.Linq;

namespace EltaZa.LaunchMonitor
{
    public class SdkProvider : ISdkProvider
    {
        private readonly string Protocol = "_launchMonitor._tcp.local.";
        private Dictionary<string, SdkDevice> _devices = new Dictionary<string, SdkDevice>();
        private SdkAuthorization _authorization = new SdkAuthorization();
        /// <summary>
        /// A response whose address equals this value is marked USB connected, and the value is
        /// copied into every device's UsbIpAddress.
        /// </summary>
        private string _usbDiscoveryIp = "10.0.0.1";

        public IAuthorization Authorization
        {
            get => _authorization;
        }

        private async Task DiscoverDevices()
        {
            var resultDevices = new Dictionary<string, SdkDevice>();

            var responses = await ZeroconfResolver.ResolveAsync(Protocol);

            // Clearing happens only after resolution returns, so a throwing resolve keeps the
            // previous list; a failure inside the loop below leaves it empty.
            if (_devices.Count > 0)
            {
                _devices.Clear();
            }

            if (responses.Count > 0)
            {
                foreach (var response in responses)
                {
                    var lmFromMdns = response.DisplayName;
                    if (lmFromMdns == "linux")
                    {
                        Log.Warning("Found launch monitor with invalid name at {0}:{1}", response.IPAddress, lmFromMdns);
                        continue;
                    }

                    if (response.Services.Count() == 0)
                    {
                        Log.Warning("Found launch monitor with no services {0}", lmFromMdns);
                        continue;
                    }
                    // Drops the first three characters of the advertised name and prefixes fsg_,
                    // so fsg1234 becomes fsg_1234; a name shorter than three characters makes
                    // Remove throw.
                    var id = "fsg_" + lmFromMdns.Remove(0, 3);

                    // Only the first service's port is used; the connect address joins the
                    // advertised name, the fixed host suffix and this port, while the direct
                    // address joins the raw IP with the same port.
                    var rport = response.Services.FirstOrDefault().Value.Port;
                    var connectUrl = String.Format("{0}:{1}", lmFromMdns + ".lm.launch-api.example", rport);
                    var restUrl = lmFromMdns + ".lm.launch-api.example";
                    var directIpAddress = String.Format("{0}:{1}", response.IPAddress, rport);
                    var usbConnected = response.IPAddress == _usbDiscoveryIp;


                    // Responses that map to one id share a single device: later ones overwrite its
                    // addresses, but UsbConnected keeps the value set by the first.
                    if (!resultDevices.ContainsKey(id))
                    {
                        var device = new SdkDevice
                        {
                            Id = id,
                            ConnectUrl = connectUrl,
                            RestUrl = restUrl,
                            DirectIpAddress = directIpAddress,
                            UsbConnected = usbConnected,
                            UsbIpAddress = _usbDiscoveryIp
                        };
                        resultDevices.Add(id, device);
                    }
                    else
                    {
                        var device = resultDevices[id];
                        device.ConnectUrl = connectUrl;
                        device.RestUrl = restUrl;
                        device.DirectIpAddress = directIpAddress;
                        device.UsbIpAddress = _usbDiscoveryIp;
                    }
                }
            }

            _devices = resultDevices;

            if (_devices.Count > 0)
            {
                Log.Information("Found {count} launch monitor(s)", _devices.Count);
                foreach (var device in _devices.Values)
                {
                    Log.Debug("{id} {ipAddress}", device.Id, device.ConnectUrl);
                }
            }
            else
            {
                Log.Information("No launch monitors found");
            }
        }

        /// <summary>
        /// Authorization stays the empty-claims default until this completes, and it is not
        /// replaced if Authenticate throws.
        /// </summary>
        public async Task Initialize(string accountId, string accountKey)
        {
            await Authentication.Authenticate(accountId, accountKey);
            _authorization = new SdkAuthorization(Authentication.Groups);            
        }

        public async Task<IReadOnlyList<IDevice>> FindDevicesAsync()
        {
            await DiscoverDevices();

            return _devices.Select(d => d.Value).ToList();
        }

        public async Task<IDevice> FindDeviceAsync(string identifier)
        {
            IDevice device = null;

            // Lookup needs the exact fsg_ form of the id, because discovered keys are built that
            // way; an id not found returns null.
            await DiscoverDevices();

            if (_devices.ContainsKey(identifier))
            {
                device = _devices[identifier];
            }
            else
            {
                Log.Information("Device {id} not found", identifier);
            }

            return device;
        }

        public IDevice UseDevice(string identifier)
        {
            IDevice device = null;
            string fsgPrefix = "";
            Boolean validId = true;

            // The checks run from most to least specific because an fsg_ id also starts with fsg
            // and fs. Each branch yields a hostname prefix like fsg1234 and an id like fsg_1234;
            // for example, fs1234 gives both. Any other identifier returns null.
            if (identifier.StartsWith("fsg_"))
            {
                fsgPrefix = identifier.Replace("fsg_", "fsg");
            } else if(identifier.StartsWith("fsg"))
            {
                fsgPrefix = identifier;
                identifier = identifier.Replace("fsg", "fsg_");
            } 
            else if (identifier.StartsWith("fs"))
            {
                fsgPrefix = identifier.Replace("fs", "fsg");
                identifier = identifier.Replace("fs", "fsg_");
            } else 
            {
                validId = false;
            }

            // Without discovery, the port is fixed and DirectIpAddress and UsbConnected keep their
            // defaults.
            var rport = 8443;
            var connectUrl = String.Format("{0}:{1}", fsgPrefix + ".lm.launch-api.example", rport);
            var restUrl = fsgPrefix + ".lm.launch-api.example";
            if ( validId )
            {
                device = new SdkDevice
                {
                    Id = identifier,
                    ConnectUrl = connectUrl,
                    RestUrl = restUrl,
                    UsbIpAddress = _usbDiscoveryIp
                };
            }
            
            return device;
        }

        public void SetUsbDiscoveryIp(string ip)
        {
            _usbDiscoveryIp = ip;
            Log.Debug("Set USB discovery IP to:{ipAddress}", _usbDiscoveryIp);
        }
    }
}
