namespace Core.Components.SsdpDiscovery.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Core.Net;

    /// <summary>
    ///     Sends the SSDP M-SEARCH packets.
    /// </summary>
    internal interface ISender
    {
        /// <summary>Sends the search for the option several times from the socket.</summary>
        Task StartAsync(IUdpClientWrapper udpClient, SearchOption searchOptions, CancellationToken ct);
    }
}
