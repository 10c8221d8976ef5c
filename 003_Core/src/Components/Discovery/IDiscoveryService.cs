namespace Core.Components.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Finds cameras on the computer's networks with Bonjour, and tells whether the computer has a
    ///     network interface with a static address.
    /// </summary>
    public interface IDiscoveryService
    {
        /// <summary>
        ///     Searches on every usable interface, reports each device as it answers, and gives all of
        ///     them when the search ends.
        /// </summary>
        Task<IEnumerable<DiscoveredDevice>> GetDevicesAsync(Action<DiscoveredDevice> reportDeviceFound, CancellationToken ct);

        /// <summary>Whether a usable interface has IPv4 settings with DHCP turned off.</summary>
        bool IsStaticNetworkInterfaceAvailable();
    }
}
