namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;

    /// <summary>
    ///     Brings the local site list in line with the user's cloud sites.
    /// </summary>
    public interface IInternetSiteListSyncService
    {
        /// <summary>Renames and re-versions, adds and removes local sites after the cloud's.</summary>
        Task SynchronizeSiteListAsync(TokenCredentials credentials, CancellationToken ct);
    }
}
