/*
 * Finds devices on the local network by starting one Bonjour search per usable network interface
 * and collecting what the searches report. GetDevicesAsync picks one IPv4 address for each
 * interface that is up, can send, and is neither loopback nor tunnel. It runs the searches
 * concurrently and completes when all of them have finished. IsStaticNetworkInterfaceAvailable
 * applies the same interface filter to tell whether any of those interfaces has DHCP turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using Core.Components.Discovery.Bonjour;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

namespace Core.Components.Discovery
{
    class DiscoveryService : IDiscoveryService
    {
        private const string LinkLocalPrefix = "169.254.";

        private readonly IBonjourService bonjourService;

        public DiscoveryService(IBonjourService bonjourService)
        {
            this.bonjourService = bonjourService;
        }

        public async Task<IEnumerable<DiscoveredDevice>> GetDevicesAsync(Action<DiscoveredDevice> reportDeviceFound,
                                                                         CancellationToken ct)
        {
            // A null callback becomes a no-op, so the shared callback below can always invoke it.
            Action<DiscoveredDevice> deviceCallback = reportDeviceFound ?? (device => { });

            // The bag is filled from the callback of several concurrent searches. It keeps every
            // report without merging by serial number, so a device reported more than once appears
            // more than once.
            var discoveredDevices = new System.Collections.Concurrent.ConcurrentBag<DiscoveredDevice>();

            Action<DiscoveredDevice> callback = device =>
            {
                Log.Trace("Found device with Bonjour: {0} - {1}", device.Address, device.SerialNumber);
                discoveredDevices.Add(device);
                deviceCallback(device);
            };

            IList<Task> tasks = new List<Task>();

            // Cast on each interface to make sure that we find devices with static IP as well
            foreach (IPAddress address in GetInterfaceAdresses())
            {
                // Each search gets the caller's token and the same callback.
                tasks.Add(bonjourService.StartDiscoveryAsync(address, callback, ct));
            }

            Log.Info("Waiting for search to finish");
            // With no usable interface the task list is empty, so this completes at once and the
            // result is empty. If any search faults, the await rethrows and no devices are
            // returned.
            await Task.WhenAll(tasks);
            Log.Debug("Search finished");

            return discoveredDevices;
        }

        public bool IsStaticNetworkInterfaceAvailable()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(IsValidNetworkInterface);

            foreach (var networkInterface in interfaces)
            {
                var ipProperties = networkInterface.GetIPProperties().GetIPv4Properties();

                // Interfaces without IPv4 properties are skipped; a single IPv4 interface with
                // DHCP off is enough to return true.
                if (ipProperties != null && ipProperties.IsDhcpEnabled == false)
                {
                    return true;
                }
            }

            return false;   
        }

        static bool IsValidNetworkInterface(NetworkInterface networkInterface)
        {
            return !networkInterface.IsReceiveOnly && networkInterface.OperationalStatus == OperationalStatus.Up &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel;
        }

        /// <summary>
        /// Get one ip address for each valid interface
        /// </summary>
        /// <returns>List of ip addresses</returns>
        private static IEnumerable<IPAddress> GetInterfaceAdresses()
        {
            IList<IPAddress> addresses = new List<IPAddress>();

            var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(IsValidNetworkInterface);

            foreach (var networkInterface in interfaces)
            {
                var unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses;

                // The guard matters because Aggregate without a seed throws on an empty sequence.
                if (unicastAddresses.Any())
                {
                    var allIpAddressesBuilt = unicastAddresses.Select(u => u.Address.ToString()).Aggregate((first, second) => first + ", " + second);

                    Log.Info("Found addresses: {0} on {1}", allIpAddressesBuilt, networkInterface.Name);

                    var interfaceAddress = GetInterfaceAddress(unicastAddresses);

                    // An interface with only IPv6 addresses yields null here and gets no search.
                    if (interfaceAddress != null)
                    {
                        Log.Info("Interface registered: {0}", interfaceAddress.Address);
                        addresses.Add(interfaceAddress.Address);
                    }
                }
                else
                {
                    Log.Info("No addresses found on interface: {0}", networkInterface.Name);
                }
            }

            return addresses;
        }

        static UnicastIPAddressInformation GetInterfaceAddress(UnicastIPAddressInformationCollection unicastAddresses)
        {
            // Look for IPv4 interface (skip IPv6 interface and ignore local "link-local")
            var inetAddr = unicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                                                                !a.Address.ToString().StartsWith(LinkLocalPrefix, StringComparison.Ordinal));

            // Did not find any address, so fall back on any IPv4 address, including link-local
            if (inetAddr == null)
            {
                inetAddr = unicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }

            return inetAddr;
        }
    }
}
