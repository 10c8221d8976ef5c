namespace Services.Components.InternetAccess.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;
    using Components.Sites;

    /// <summary>
    /// Interface for internet site upload service
    /// </summary>
    internal interface IUploadInternetSiteService
    {
        /// <summary>
        /// Method to upload all non-internet site
        /// </summary>
        /// <param name="credentials">The credentials</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Async task result</returns>
        Task UploadAllNonInternetSitesAsync(TokenCredentials credentials, CancellationToken ct);

        /// <summary>
        /// Method to upload non-internet site async
        /// </summary>
        /// <param name="siteToUpload">Uploaded non-internet site</param>
        /// <param name="credentials">The credentials</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Async task result</returns>
        Task UploadNonInternetSiteAsync(Site siteToUpload, TokenCredentials credentials, CancellationToken ct);
    }
}
