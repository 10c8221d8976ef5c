namespace Core.Components.Discovery.Bonjour
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Runs a Bonjour (multicast DNS) search on one network interface.
    /// </summary>
    internal interface IBonjourService
    {
        /// <summary>
        ///     Sends the search from the interface address and reports each device that answers until
        ///     the token is cancelled.
        /// </summary>
        Task StartDiscoveryAsync(IPAddress networkInterface, Action<DiscoveredDevice> progress, CancellationToken ct);
    }
}
