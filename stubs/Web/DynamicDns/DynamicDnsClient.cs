// Stand-in for the cloud SDK's dynamic DNS client (Telvonex.Web.DynamicDns), over the simulated
// cloud: a camera registered to an account resolves to what its name service reports.
namespace Telvonex.Web.DynamicDns
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     A camera to register, under a host name.
    /// </summary>
    public class DnsDevice
    {
        public DnsDevice(string serialNumber, string hostName)
        {
            this.SerialNumber = serialNumber;
            this.HostName = hostName;
        }

        public string SerialNumber { get; private set; }

        public string HostName { get; private set; }
    }

    /// <summary>
    ///     Where the dynamic DNS finds a camera; addresses are null until the camera reports them.
    /// </summary>
    public class DnsResolveResult
    {
        public DnsResolveResult(string serialNumber, string hostName, IPAddress localIp, int? localPort, IPAddress externalIp, int? externalPort)
        {
            this.SerialNumber = serialNumber;
            this.HostName = hostName;
            this.LocalIp = localIp;
            this.LocalPort = localPort;
            this.ExternalIp = externalIp;
            this.ExternalPort = externalPort;
        }

        public string SerialNumber { get; private set; }

        public string HostName { get; private set; }

        public IPAddress LocalIp { get; private set; }

        public int? LocalPort { get; private set; }

        public IPAddress ExternalIp { get; private set; }

        public int? ExternalPort { get; private set; }
    }

    /// <summary>
    ///     Registers cameras with the user's dynamic DNS and resolves them.
    /// </summary>
    public interface IDynamicDnsClient
    {
        Task RegisterAsync(IEnumerable<DnsDevice> devices, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Resolves those of the cameras that are registered to the user.</summary>
        Task<IEnumerable<DnsResolveResult>> ResolveAsync(IEnumerable<string> serialNumbers, TokenCredentials credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The dynamic DNS client over the simulated cloud.
    /// </summary>
    public class DynamicDnsClient : IDynamicDnsClient
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public DynamicDnsClient(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task RegisterAsync(IEnumerable<DnsDevice> devices, TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    lock (account)
                    {
                        devices.ToList().ForEach(d => account.DnsHostNames[d.SerialNumber] = d.HostName);
                    }
                },
                ct);
        }

        public Task<IEnumerable<DnsResolveResult>> ResolveAsync(IEnumerable<string> serialNumbers, TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    lock (account)
                    {
                        return (IEnumerable<DnsResolveResult>)serialNumbers.Select(s => Resolve(account, s)).Where(r => r != null).ToList();
                    }
                },
                ct);
        }

        /// <summary>Resolves a camera of the account, or gives null when it is not registered.</summary>
        internal static DnsResolveResult Resolve(CloudAccount account, string serialNumber)
        {
            string hostName;
            if (!account.DnsHostNames.TryGetValue(serialNumber, out hostName))
            {
                return null;
            }

            var report = SimulatedCamera.GetNameServiceReport(serialNumber);
            return report == null
                ? new DnsResolveResult(serialNumber, hostName, null, null, null, null)
                : new DnsResolveResult(serialNumber, hostName, report.LocalAddress, report.LocalPort, report.ExternalAddress, report.ExternalPort);
        }
    }
}
