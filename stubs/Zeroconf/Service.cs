// Part of the replacement for the Zeroconf package, which the package registry does not serve.
namespace Zeroconf
{
    internal class Service : IService
    {
        public int Port { get; set; }
    }
}
