namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Net;

    /// <summary>
    ///     One SSDP socket: receives datagrams and, when it is not the multicast one, sends the search.
    /// </summary>
    internal interface IReceiver
    {
        /// <summary>Reports every datagram received until the token is cancelled.</summary>
        Task StartAnnouncementRequestAsync(Action<UdpResponse> reportUdpResponseAction, SearchOption searchOptions, CancellationToken ct);
    }
}
