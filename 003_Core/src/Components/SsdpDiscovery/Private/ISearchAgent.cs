namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Net;

    /// <summary>
    ///     Runs the SSDP search on one local address: a unicast receiver that sends the search, and a
    ///     multicast receiver that hears the announcements.
    /// </summary>
    internal interface ISearchAgent
    {
        /// <summary>Reports every datagram received until the token is cancelled.</summary>
        Task SearchAsync(IPAddress address, Action<UdpResponse> reportUdpResponseAction, SearchOption searchOptions, CancellationToken ct);
    }
}
