namespace Core.Net
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Sends and fetches strings over HTTP with a time limit; a time-out and a cancellation both
    ///     end in a <see cref="WebException" />.
    /// </summary>
    public interface IWebTaskClient
    {
        /// <summary>Posts the string and gives the answer.</summary>
        Task<string> PostStringAsync(Uri uri, string contentData, CancellationToken ct, TimeSpan? httpTimeout = null);

        /// <summary>Posts the string with credentials and gives the answer.</summary>
        Task<string> PostStringAsync(Uri uri, string contentData, NetworkCredential credentials, CancellationToken ct, TimeSpan? httpTimeout = null);

        /// <summary>Posts the string with credentials and content type and gives the answer.</summary>
        Task<string> PostStringAsync(Uri uri, string contentData, NetworkCredential credentials, string contentType, CancellationToken ct, TimeSpan? httpTimeout = null);

        /// <summary>Fetches the string.</summary>
        Task<string> GetStringAsync(Uri uri, CancellationToken ct, TimeSpan? httpTimeout = null);

        /// <summary>Fetches the string with credentials.</summary>
        Task<string> GetStringAsync(Uri uri, NetworkCredential credentials, CancellationToken ct, TimeSpan? httpTimeout = null);
    }
}
