namespace Zeroconf
{
    internal class Service : IService
    {
        public int Port { get; set; }
    }
}
