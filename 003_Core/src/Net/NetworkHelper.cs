namespace Core.Net
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Helper for getting network information.
    /// </summary>
    public class NetworkHelper : INetworkHelper
    {
        /// <summary>
        /// Parsed into an IPAddress so that it can be compared with Equals against each configured
        /// address.
        /// </summary>
        private const string InvalidIpAddress = "0.0.0.0";

        /// <inheritdoc />
        public IList<string> GetComputerDnsServers()
        {
            var invalidIpAddress = IPAddress.Parse(InvalidIpAddress);

            IList<string> staticIps = new List<string>();

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var network in networkInterfaces)
            {
                var interfaceProperties = network.GetIPProperties();
                var dnsAddresses = interfaceProperties.DnsAddresses;

                foreach (var ipAddress in dnsAddresses)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Duplicates are found by comparing text forms against every address
                        // already kept, so an address listed on several interfaces is added only
                        // once.
                        if (staticIps.All(address => address != ipAddress.ToString()) && !ipAddress.Equals(invalidIpAddress))
                        {
                            Log.Info("Found new IPv4 static IP address: " + ipAddress);
                            staticIps.Add(ipAddress.ToString());
                        }
                    }
                }
            }

            // The list is empty rather than null when no usable address is found.
            return staticIps;
        }
    }
}
