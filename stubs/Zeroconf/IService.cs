// Part of the replacement for the Zeroconf package, which the package registry does not serve.
namespace Zeroconf
{
    public interface IService
    {
        int Port { get; }
    }
}
