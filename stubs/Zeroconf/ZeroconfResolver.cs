/*
 * Replacement for the Zeroconf package, which the package registry does not serve, with only what
 * the SDK calls. ResolveAsync sends a real mDNS query for the service's PTR records through
 * Makaretu.Dns.Multicast, collects the answers for a few seconds, and returns one host for each
 * instance that answered: its name, the address of its A record and the port of its SRV record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        private const int ScanMilliseconds = 2000;

        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol)
        {
            var service = new DomainName(protocol.TrimEnd('.'));
            var records = new List<ResourceRecord>();

            using (var mdns = new MulticastService())
            {
                mdns.AnswerReceived += (sender, e) =>
                {
                    lock (records)
                    {
                        records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords));
                    }
                };
                mdns.Start();
                mdns.SendQuery(service, type: DnsType.PTR);
                await Task.Delay(ScanMilliseconds);
                mdns.Stop();
            }

            var hosts = new List<IZeroconfHost>();
            var instances = records.OfType<PTRRecord>().Where(r => r.Name == service).Select(r => r.DomainName).Distinct();

            foreach (var instance in instances)
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                var address = srv == null ? null : records.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target);

                if (srv == null || address == null)
                {
                    continue;
                }

                hosts.Add(new ZeroconfHost
                {
                    DisplayName = instance.Labels[0],
                    IPAddress = address.Address.ToString(),
                    Services = new Dictionary<string, IService> { { protocol, new Service { Port = srv.Port } } }
                });
            }

            return hosts;
        }
    }
}
