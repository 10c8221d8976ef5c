namespace Core.Components.SsdpDiscovery
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Finds UPnP devices with SSDP on every local IPv4 address, from search replies and from the
    ///     announcements heard.
    /// </summary>
    public interface ISearchClient
    {
        /// <summary>Searches until the token is cancelled and reports each device once.</summary>
        Task SearchAsync(Action<SsdpDevice> progress, SearchOption searchOptions, CancellationToken ct);
    }
}
