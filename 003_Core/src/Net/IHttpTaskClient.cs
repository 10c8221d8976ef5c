namespace Core.Net
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Sends and fetches strings over HTTP.
    /// </summary>
    public interface IHttpTaskClient
    {
        /// <summary>Posts the string and gives the answer.</summary>
        Task<string> UploadStringAsync(Uri uri, NetworkCredential credentials, string contentData, CancellationToken ct);

        /// <summary>Posts the string with the content type and gives the answer.</summary>
        Task<string> UploadStringAsync(Uri uri, NetworkCredential credentials, string contentData, string contentType, CancellationToken ct);

        /// <summary>Fetches the string.</summary>
        Task<string> DownloadStringAsync(Uri uri, NetworkCredential credentials, CancellationToken ct);
    }
}
