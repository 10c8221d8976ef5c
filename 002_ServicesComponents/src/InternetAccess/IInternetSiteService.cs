namespace Services.Components.InternetAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;

    using Services.Components.Cameras;
    using Services.Components.Sites;

    /// <summary>
    ///     The user's cloud sites, as local sites and cameras.
    /// </summary>
    public interface IInternetSiteService
    {
        /// <summary>Adds the site with its cameras to the cloud; throws <see cref="ExistingSiteException" /> when the name is taken.</summary>
        Task<AddedInternetSite> AddSiteAsync(Site site, IEnumerable<StoredCamera> cameras, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Replaces the cloud site with the local site and cameras; gives the new version.</summary>
        Task<int> ReplaceSiteAsync(Site site, IEnumerable<StoredCamera> cameras, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Removes the site from the cloud.</summary>
        Task RemoveSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Gives the site's cloud copy.</summary>
        Task<InternetSite> GetSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Gives the user's cloud sites, with no local id.</summary>
        Task<IEnumerable<Site>> ListSitesAsync(TokenCredentials credentials, CancellationToken ct);
    }
}
