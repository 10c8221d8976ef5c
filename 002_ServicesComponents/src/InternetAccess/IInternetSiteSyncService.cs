namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     Synchronises the local sites and cameras with the cloud, one synchronisation at a time;
    ///     without a cloud sign-in they do nothing.
    /// </summary>
    [SingleInstance]
    public interface IInternetSiteSyncService
    {
        /// <summary>
        ///     Synchronises the site list both ways, uploads the local-only sites, then the current
        ///     site; cloud errors are logged, a refused token is removed.
        /// </summary>
        /// <param name="incrementLocalVersion">True when the current site was changed locally.</param>
        /// <param name="ct">Cancels the synchronisation.</param>
        Task SynchronizeAsync(bool incrementLocalVersion = false, CancellationToken ct = default(CancellationToken));

        /// <summary>Synchronises the current site; a refused token is removed and the error thrown.</summary>
        /// <param name="incrementLocalVersion">True when the current site was changed locally.</param>
        /// <param name="ct">Cancels the synchronisation.</param>
        Task SynchronizeCurrentSiteAsync(bool incrementLocalVersion, CancellationToken ct);

        /// <summary>Synchronises the site list and uploads the local-only sites; cloud errors are thrown.</summary>
        Task SynchronizeSiteListAsync(CancellationToken ct);

        /// <summary>Brings the current site in line with its stored cloud copy, without the cloud.</summary>
        void SynchronizeCurrentSiteWithLocalInternetSettings();
    }
}
