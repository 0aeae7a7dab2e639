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
