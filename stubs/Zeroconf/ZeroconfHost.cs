// Part of the replacement for the Zeroconf package, which the package registry does not serve.
using System.Collections.Generic;

namespace Zeroconf
{
    internal class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
        public IReadOnlyDictionary<string, IService> Services { get; set; }
    }
}
