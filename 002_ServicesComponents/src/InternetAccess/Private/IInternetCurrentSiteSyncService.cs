namespace Services.Components.InternetAccess.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;

    /// <summary>
    ///     Brings the current site and its cameras in line with its cloud site, or the cloud site
    ///     with them when only the local side changed.
    /// </summary>
    internal interface IInternetCurrentSiteSyncService
    {
        Task SynchronizeSiteAsync(TokenCredentials credentials, CancellationToken ct);

        /// <summary>Applies the stored cloud copy, without the cloud.</summary>
        void SynchronizeSiteWithLocalInternetSettings();
    }
}
