namespace Core.Components.SsdpDiscovery.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Builds a device from its description document.
    /// </summary>
    internal interface ISsdpDeviceFactory
    {
        /// <summary>
        ///     Downloads the description at the location and reads it; a failed download throws
        ///     <see cref="SsdpException" />.
        /// </summary>
        Task<SsdpDevice> GetSsdpDeviceAsync(string location, CancellationToken ct);
    }
}
