namespace Zeroconf
{
    public interface IService
    {
        int Port { get; }
    }
}
