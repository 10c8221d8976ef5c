namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     The current site's cloud copy as kept in the settings (members the cameras and log-in
    ///     folders call; the cloud issue adds the rest).
    /// </summary>
    public interface IInternetSiteSettingService
    {
        /// <summary>Gives the stored copy, or null.</summary>
        InternetSite GetInternetSite();
    }

    /// <summary>
    ///     Synchronises the local sites and cameras with the cloud.
    /// </summary>
    public interface IInternetSiteSyncService
    {
        /// <summary>Synchronises the site list and the current site; does nothing without a cloud sign-in.</summary>
        Task SynchronizeAsync(bool incrementLocalVersion, CancellationToken ct);

        /// <summary>Synchronises the current site; does nothing without a cloud sign-in.</summary>
        Task SynchronizeCurrentSiteAsync(bool incrementLocalVersion, CancellationToken ct);

        /// <summary>Synchronises the site list; does nothing without a cloud sign-in.</summary>
        Task SynchronizeSiteListAsync(CancellationToken ct);

        /// <summary>Brings the current site's cameras in line with the stored cloud copy.</summary>
        void SynchronizeCurrentSiteWithLocalInternetSettings();
    }
}
