/*
 * Performs single HTTP POST and GET requests that return the response body as a string, each on
 * its own WebClient. Every call gets a client from CreateWebClient, which sets the credentials and
 * drops the proxy for link-local hosts. The call then starts the request and ties the cancellation
 * token to WebClient.CancelAsync while it awaits. The client is disposed afterwards.
 */
namespace Core.Net
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    internal class HttpTaskClient : IHttpTaskClient
    {
        private const string PostMethod = "POST";
        private const string LinkLocalPrefix = "169.254";

        public async Task<string> UploadStringAsync(Uri uri, NetworkCredential credentials, string contentData, CancellationToken ct)
        {
            using (var client = CreateWebClient(uri, credentials))
            {
                var uploadTask = client.UploadStringTaskAsync(uri, PostMethod, contentData);

                // The request starts before the token is registered, so a token that is already
                // cancelled cancels it at once. The registration is disposed before the client, so
                // a late cancellation cannot reach a disposed client. ConfigureAwait(false) lets
                // the rest of the method run without the caller's synchronization context.
                using (ct.Register(client.CancelAsync))
                {
                    return await uploadTask.ConfigureAwait(false);
                }
            }
        }

        public async Task<string> UploadStringAsync(Uri uri, NetworkCredential credentials, string contentData, string contentType, CancellationToken ct)
        {
            using (var client = CreateWebClient(uri, credentials))
            {
                // Same as the overload above except for the explicit Content-Type header.
                client.Headers.Add(HttpRequestHeader.ContentType, contentType);
                var uploadTask = client.UploadStringTaskAsync(uri, PostMethod, contentData);

                using (ct.Register(client.CancelAsync))
                {
                    return await uploadTask.ConfigureAwait(false);
                }
            }
        }

	    public async Task<string> DownloadStringAsync(Uri uri, NetworkCredential credentials, CancellationToken ct)
	    {
			using (var client = CreateWebClient(uri, credentials))
			{
				var downloadTask = client.DownloadStringTaskAsync(uri);

				// Same cancellation wiring as the uploads: the download starts first, and the
				// registration is released before the client is disposed.
				using (ct.Register(client.CancelAsync))
				{
					return await downloadTask.ConfigureAwait(false);
				}
			}
	    }

        /// <summary>
        /// Clearing the local before returning means the finally block disposes the client only
        /// when setup throws. On success the caller owns the client and must dispose it.
        /// </summary>
        private static WebClient CreateWebClient(Uri uri, NetworkCredential credentials)
        {
            WebClient client = null;
            try
            {
                client = new WebClient();
                client.Credentials = credentials;
                RemoveProxyIfLinkLocal(uri, client);
                var returnClient = client;
                client = null;
                return returnClient;
            }
            finally
            {
                client?.Dispose();
            }
        }

        private static void RemoveProxyIfLinkLocal(Uri uri, WebClient client)
        {
            if (uri.Host.StartsWith(LinkLocalPrefix, StringComparison.Ordinal))
            {
                client.Proxy = null;
            }
        }
    }
}
