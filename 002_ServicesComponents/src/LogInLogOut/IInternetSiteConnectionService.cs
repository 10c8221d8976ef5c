namespace Services.Components.LogInLogOut
{
    using System.Collections.Generic;
    using System.Threading;
    using DeviceConnection;
    using InternetAccess;

    /// <summary>
    /// Interface for service handling connections to an internet site.
    /// </summary>
    public interface IInternetSiteConnectionService
    {
        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <param name="internetSite">The internet site.</param>
        /// <param name="ct">The CancellationToken.</param>
        /// <returns>Collection of connections retrieved.</returns>
        IEnumerable<AsyncDeviceConnection> GetConnections(InternetSite internetSite, CancellationToken ct);

        /// <summary>
        /// Gets a collection of connections from given internet cameras.
        /// </summary>
        /// <param name="cameras">The internet camera.</param>
        /// <param name="ct">The CancellationToken.</param>
        /// <returns>Collection of connections retrieved.</returns>
        IEnumerable<AsyncDeviceConnection> GetConnections(IEnumerable<InternetCamera> cameras, CancellationToken ct);
    }
}
