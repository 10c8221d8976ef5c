/*
 * Holds one resolved address record for a device, keyed by its serial number: a host name plus
 * local and external IP and port pairs.
 */
using System.Net;
using Telvonex.Core.Contracts;

namespace Services.Components.InternetAccess
{
    public class DnsResolveResult
    {
        public DnsResolveResult(string serialNumber, string hostName, IPAddress localIp, int? localPort, IPAddress externalIp, int? externalPort)
        {
            // Only the serial number is checked; the host name, addresses and nullable ports are
            // stored as given, so any of them may be absent.
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber);
            
            SerialNumber = serialNumber;
            HostName = hostName;
            LocalIp = localIp;
            LocalPort = localPort;
            ExternalIp = externalIp;
            ExternalPort = externalPort;
        }
        /// <summary>
        /// Private setters mean these values are fixed once the constructor runs.
        /// </summary>
        public string SerialNumber { get; private set; }
        public string HostName { get; private set; }
        public IPAddress LocalIp { get; private set; }
        public int? LocalPort { get; private set; }
        public IPAddress ExternalIp { get; private set; }
        public int? ExternalPort { get; private set; }
    }
}
