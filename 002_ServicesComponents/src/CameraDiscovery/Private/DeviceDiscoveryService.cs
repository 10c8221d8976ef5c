/*
 * Finds cameras on the network by running a discovery-service search and an SSDP search side by
 * side. Each result becomes a DeviceConnectionInfo, and only the first result per serial number is
 * passed to the caller's callback. GetDeviceAddressesAsync wraps that callback with an address
 * pattern check and an existing-device check, while GetDevicesUnfilteredAsync reports every unique
 * device. SSDP results count only when the manufacturer matches and the address parses as an
 * absolute URI. AddressRangeFilter builds the address pattern once from the discovery settings.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Core.Components.Discovery;
using Core.Components.SsdpDiscovery;
using Services.Components.DeviceConnection;

namespace Services.Components.CameraDiscovery.Private
{
    internal class DeviceDiscoveryService : IDeviceDiscoveryService
    {
        private const string LinkLocalPrefix = "169.254.";
        private const string TelvonexManufacturerName = "TELVONEX";

        private readonly IDiscoveryService discoveryService;

        private readonly IAddressRangeFilter addressRangeFilter;

        private readonly IExistingDeviceFilter existingDeviceFilter;

        private readonly ISearchClient searchClient;

        public DeviceDiscoveryService(IDiscoveryService discoveryService, ISearchClient searchClient, IAddressRangeFilter addressRangeFilter, IExistingDeviceFilter existingDeviceFilter)
        {
            this.discoveryService = discoveryService;
            this.addressRangeFilter = addressRangeFilter;
            this.existingDeviceFilter = existingDeviceFilter;
            this.searchClient = searchClient;
        }

        public async Task GetDeviceAddressesAsync(Action<DeviceConnectionInfo> deviceFoundAction, CancellationToken ct)
        {
            // A device is reported only when its address matches the configured pattern and
            // CanBeAdded returns true, which means the camera still has room to be added.
            Action<DeviceConnectionInfo> reportAction =
                discoveredDevice =>
                {
                    if (this.addressRangeFilter.IsAllowed(discoveredDevice.Address) &&
                        this.existingDeviceFilter.CanBeAdded(discoveredDevice.SerialNumber))
                    {
                        deviceFoundAction(discoveredDevice);
                    }
                };

            // Filtering runs after deduplication in GetDevicesUnfilteredAsync. A serial number
            // first reported at an address the pattern rejects is therefore not reported again
            // when the other search finds it at an allowed address.
            await this.GetDevicesUnfilteredAsync(reportAction, ct);
        }

        public async Task GetDevicesUnfilteredAsync(Action<DeviceConnectionInfo> deviceFoundAction, CancellationToken ct)
        {
            // Keyed by serial number and written to by both searches. TryAdd succeeds only for the
            // first report of a serial number, so a device found by both searches, or at two
            // addresses, reaches the callback once.
            var foundDevices = new ConcurrentDictionary<string, DeviceConnectionInfo>();
            Action<DeviceConnectionInfo> cacheDevicesAction =
                device =>
                {
                    if (foundDevices.TryAdd(device.SerialNumber, device))
                    {
                        deviceFoundAction(device);
                    }
                };

            Task findExtensiveTask = this.discoveryService.GetDevicesAsync(
                discoveredDevice => cacheDevicesAction(GetDeviceConnectionInfo(discoveredDevice)), 
                ct);

            Task findQuickTask = this.searchClient.SearchAsync(SsdpReportAction(cacheDevicesAction), SearchOption.HostDevices, ct);

            // The method returns only after both searches end, so the caller's callback may keep
            // firing until then.
            await Task.WhenAll(findExtensiveTask, findQuickTask);
        }

        public bool IsStaticNetworkInterfaceAvailable()
        {
            return this.discoveryService.IsStaticNetworkInterfaceAvailable();
        }

        private static Action<SsdpDevice> SsdpReportAction(Action<DeviceConnectionInfo> reportAction)
        {
            return (device) =>
                {
                    if (!IsTelvonexSsdpDevice(device))
                    {
                        Log.Debug("Found non-Telvonex device {0}", device.DeviceDescriptionAddress);
                        return;
                    }

                    Uri deviceAddress;
                    if (Uri.TryCreate(device.Address, UriKind.Absolute, out deviceAddress))
                    {
                        reportAction(new DeviceConnectionInfo(device.SerialNumber, deviceAddress.Host, deviceAddress.Port));
                    }
                };
        }

        private static bool IsTelvonexSsdpDevice(SsdpDevice device)
        {
            // Matching ignores case, so both "telvonex" and "TELVONEX" count as the expected manufacturer.
            return string.Compare(device.Manufacturer, TelvonexManufacturerName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Picks the endpoint the connection info carries. It uses the routable address normally,
        /// and the link-local one when no routable address exists or the device was seen through a
        /// link-local interface.
        /// </summary>
        private static DeviceConnectionInfo GetDeviceConnectionInfo(DiscoveredDevice device)
        {
            var ipEndPoint = device.Address;

            if (ipEndPoint == null)
            {
                // If no routable address could be found on any interface - use link-local address 
                ipEndPoint = device.LinkLocal;
            }
            else
            {
                // If a device has both link-local address and routable IPv4 address it will be found in 
                // both cases with different IP-address. The same serial number but different 
                // interface addresses. 
                // When the device was found through a link-local interface address, 
                // the link-local endpoint is used. 
                if (device.LinkLocal != null && device.InterfaceAddress.ToString().StartsWith(LinkLocalPrefix, StringComparison.Ordinal))
                {
                    ipEndPoint = device.LinkLocal;
                }
            }

            return new DeviceConnectionInfo(device.SerialNumber, ipEndPoint.Address.ToString(), ipEndPoint.Port);
        }
    }

    /// <summary>
    /// Built once from the discovery settings. A null or empty filter leaves regexp null, which
    /// allows every address.
    /// </summary>
    [SingleInstance]
    internal class AddressRangeFilter : IAddressRangeFilter
    {
        private readonly System.Text.RegularExpressions.Regex regexp;

        public AddressRangeFilter(IDiscoveryOptionsSettings options)
        {
            Telvonex.Core.Contracts.Parameter.RequiresNotNull(options, "options");
            if (!string.IsNullOrEmpty(options.Value.Filter))
            {
                this.regexp = new System.Text.RegularExpressions.Regex(options.Value.Filter, System.Text.RegularExpressions.RegexOptions.Compiled);
            }
            else
            {
                this.regexp = null;
            }
        }

        public bool IsAllowed(string address)
        {
            // IsMatch finds the pattern anywhere in the address unless the pattern is anchored, so
            // a filter of 192\.168\. also accepts 10.192.168.1.
            return this.regexp == null || this.regexp.IsMatch(address);
        }
    }
}
