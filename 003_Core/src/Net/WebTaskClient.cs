/*
 * Sends HTTP GET and POST requests through an IHttpTaskClient and returns the response body as a
 * string, with a time limit on each request. Every request method builds a timeout source and
 * links it with the caller's token. The limit is 15 seconds unless the caller passes one. The
 * linked token is what the HTTP client receives. Cancellation from either source, or any exception
 * thrown after the linked token is cancelled, reaches the caller as a WebException with a timeout
 * message. Overloads without credentials pass null credentials on to the fuller overload.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Core.Net
{
    internal class WebTaskClient : IWebTaskClient
    {
        /// <summary>
        /// Default time limit, used whenever the httpTimeout argument is null.
        /// </summary>
        private static readonly TimeSpan HttpTimeout = TimeSpan.FromSeconds(15);

        private readonly IHttpTaskClient httpClient;

        public WebTaskClient(IHttpTaskClient httpClient)
        {
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Validates its arguments, then delegates to the credentials overload with null
        /// credentials; the timeout and cancellation handling happen there.
        /// </summary>
        public async Task<string> PostStringAsync(Uri uri, string contentData, CancellationToken ct, TimeSpan? httpTimeout = null)
        {
            Parameter.RequiresNotNull(uri, "uri");
            Parameter.RequiresNotNullOrWhiteSpace(contentData, "contentData");

            return await PostStringAsync(uri, contentData, null, ct, httpTimeout);
        }

        public async Task<string> PostStringAsync(Uri uri, string contentData, NetworkCredential credentials, CancellationToken ct, TimeSpan? httpTimeout = null)
        {
            Parameter.RequiresNotNull(uri, "uri");
            Parameter.RequiresNotNullOrWhiteSpace(contentData, "contentData");

            // The timeout starts counting here, before logging and sending, so the limit covers
            // the whole request; both sources are disposed when the request ends, the inner linked
            // one first.
            using (CancellationTokenSource timeoutCts = CreateHttpTimeoutCancellationSource(httpTimeout))
            {
                // The linked token is cancelled when either the time limit passes or the caller
                // cancels ct; only this token reaches the HTTP client.
                using (CancellationTokenSource cts = CreateLinkedTokenSource(timeoutCts.Token, ct))
                {
                    try
                    {
                        Log.Debug("POST {0}, content: {1}", uri, contentData);
                        // ConfigureAwait(false) lets the continuation run without returning to the
                        // caller's synchronization context.
                        return await httpClient.UploadStringAsync(uri, credentials, contentData, cts.Token).ConfigureAwait(false);
                    }
                    catch (Exception e) when (e is OperationCanceledException || cts.IsCancellationRequested)
                    {
                        // Mono's WebClient ends a canceled request with a WebException instead.
                        // Caller cancellation is also caught here, so a cancelled request is
                        // reported as a timeout WebException, not as OperationCanceledException.
                        throw new WebException("Timeout when connecting to: " + uri);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the overload above, but contentType is passed to the HTTP client as well;
        /// caller cancellation is again reported as a timeout WebException.
        /// </summary>
        public async Task<string> PostStringAsync(Uri uri, string contentData, NetworkCredential credentials, string contentType, CancellationToken ct, TimeSpan? httpTimeout = null)
        {
            Parameter.RequiresNotNull(uri, "uri");
            Parameter.RequiresNotNullOrWhiteSpace(contentData, "contentData");

            using (CancellationTokenSource timeoutCts = CreateHttpTimeoutCancellationSource(httpTimeout))
            {
                using (CancellationTokenSource cts = CreateLinkedTokenSource(timeoutCts.Token, ct))
                {
                    try
                    {
                        Log.Debug("POST {0}, content: {1}, type: {2}", uri, contentData, contentType);
                        return await httpClient.UploadStringAsync(uri, credentials, contentData, contentType, cts.Token).ConfigureAwait(false);
                    }
                    catch (Exception e) when (e is OperationCanceledException || cts.IsCancellationRequested)
                    {
                        // Mono's WebClient ends a canceled request with a WebException instead.
                        throw new WebException("Timeout when connecting to: " + uri);
                    }
                }
            }
        }

        public async Task<string> GetStringAsync(Uri uri, CancellationToken ct, TimeSpan? httpTimeout = null)
        {
            Parameter.RequiresNotNull(uri, "uri");
            return await GetStringAsync(uri, null, ct, httpTimeout);
        }

        /// <summary>
        /// GET counterpart of the POST overloads: same timeout source, linked token and exception
        /// conversion, but it calls DownloadStringAsync.
        /// </summary>
        public async Task<string> GetStringAsync(Uri uri, NetworkCredential credentials, CancellationToken ct, TimeSpan? httpTimeout = null)
        {
            Parameter.RequiresNotNull(uri, "uri");

            using (CancellationTokenSource timeoutCts = CreateHttpTimeoutCancellationSource(httpTimeout))
            {
                using (CancellationTokenSource cts = CreateLinkedTokenSource(timeoutCts.Token, ct))
                {
                    try
                    {
                        Log.Debug("GET {0}", uri);
                        return await httpClient.DownloadStringAsync(uri, credentials, cts.Token).ConfigureAwait(false);
                    }
                    catch (Exception e) when (e is OperationCanceledException || cts.IsCancellationRequested)
                    {
                        // Mono's WebClient ends a canceled request with a WebException instead.
                        throw new WebException("Timeout when connecting to: " + uri);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a source that cancels itself after httpTimeout, or after 15 seconds when it is
        /// null; the caller owns it and must dispose it. If CancelAfter throws, for example on a
        /// negative time other than -1 ms, the finally block disposes the new source before the
        /// exception leaves.
        /// </summary>
        private static CancellationTokenSource CreateHttpTimeoutCancellationSource(TimeSpan? httpTimeout)
        {
            CancellationTokenSource cts = null;

            try
            {
                cts = new CancellationTokenSource();
                cts.CancelAfter(httpTimeout ?? HttpTimeout);

                // Clearing the local before returning stops the finally block from disposing the
                // source that is handed out.
                CancellationTokenSource returnedTokenSource = cts;
                cts = null;
                return returnedTokenSource;
            }
            finally
            {
                if (cts != null)
                {
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancelling either token cancels the result.
        /// </summary>
        private static CancellationTokenSource CreateLinkedTokenSource(CancellationToken timeoutToken, CancellationToken ct)
        {
            return CancellationTokenSource.CreateLinkedTokenSource(timeoutToken, ct);
        }
    }
}
