// Part of the replacement for the Zeroconf package, which the package registry does not serve.
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }
}
