/*
 * Finds which of two NAS APIs a host speaks and remembers the answer per host. GetNasApiAsync
 * checks the verified cache under syncLock, and otherwise joins or starts a search task kept in
 * ongoingRequests, so concurrent calls for one host share a single search. The search asks each
 * API in list order to verify the host and stops at the first that agrees. The outcome, null
 * included, is cached, while a WebException yields null without caching.
 */
namespace Core.Components.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;

    [SingleInstance]
    internal class NasApiSelector : INasApiSelector
    {
        private readonly IList<INasApi> nasApiList;
        /// <summary>
        /// Holds the outcome for every host whose search ended without an exception; a null value
        /// means no API verified, and it is returned later without a new search.
        /// </summary>
        private readonly Dictionary<string, INasApi> verifiedApiList = new Dictionary<string, INasApi>();
        /// <summary>
        /// In-flight searches by host, removed in a finally once an awaiting caller finishes.
        /// </summary>
        private readonly Dictionary<string, Task<INasApi>> ongoingRequests = new Dictionary<string, Task<INasApi>>();
        private readonly object syncLock = new object();

        public NasApiSelector(IQnapNasApi qnapApi, IBuffaloNasApi buffaloNasApi)
        {
            // List order is search order, so the QNAP API is tried before the Buffalo one.
            this.nasApiList = new List<INasApi> { qnapApi, buffaloNasApi };
        }

        /// <summary>
        /// Only reads the cache and never starts a search, so it returns null both for unsearched
        /// hosts and for hosts cached as null.
        /// </summary>
        public INasApi GetNasApiFromCash(string host)
        {
            Log.Info("Getting NAS API for host {0}.", host);
            lock (this.syncLock)
            {
                INasApi result;
                if (this.verifiedApiList.TryGetValue(host, out result))
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the verified nasapi asyncronously if the nas api has been discovered in the past, otherwise search the nas api asyncronously
        /// </summary>
        /// <exception cref="NasException"></exception>
        /// <exception cref="WebException"></exception>
        /// <param name="host"></param>
        /// <param name="ct"></param>
        public async Task<INasApi> GetNasApiAsync(string host, CancellationToken ct)
        {
            Log.Info("Getting NAS API for host {0}.", host);
            // The token given to Task.Run only stops the work from starting; the same token is
            // also passed on to the search.
            return await Task.Run(() => this.GetNasApiIfExistsAsync(host, ct), ct);
        }

        /// <exception cref="WebException"></exception>
        private async Task<INasApi> GetNasApiIfExistsAsync(string host, CancellationToken ct)
        {
            Task<INasApi> apiTask;
            lock (this.syncLock)
            {
                INasApi api;
                if (this.verifiedApiList.TryGetValue(host, out api))
                {
                    Log.Info("Getting cached NAS API: {0}", host);
                    return api;
                }

                // Callers that arrive while a search runs await the same task; the search uses
                // only the first caller's token.
                if (!this.ongoingRequests.TryGetValue(host, out apiTask))
                {
                    Log.Info("Searching for correct NAS API: {0}", host);
                    apiTask = this.SearchCorrectNasApiAsync(host, ct);
                    this.ongoingRequests.Add(host, apiTask);
                }
            }

            try
            {
                return await this.StartNasApiSearchAsync(host, apiTask);
            }
            catch (WebException e)
            {
                Log.Info("Error communicating with NAS: {0}", e);
                // A WebException returns null without caching, so the next call searches again;
                // other exceptions propagate.
                return null;
            }
            finally
            {
                lock (this.syncLock)
                {
                    // The first caller to finish removes the entry, while the others still hold
                    // the task and get the same result.
                    this.ongoingRequests.Remove(host);
                }
            }
        }

        private async Task<INasApi> StartNasApiSearchAsync(string host, Task<INasApi> apiTask)
        {
            var api = await apiTask;
            Log.Info("Successfully retrieved NAS API: {0}", host);
            lock (this.syncLock)
            {
                // Every caller sharing a task reaches this point, so the check stops a second Add
                // from throwing on the duplicate key.
                if (!this.verifiedApiList.ContainsKey(host))
                {
                    this.verifiedApiList.Add(host, api);
                }
            }

            return api;
        }

        /// <exception cref="WebException"></exception>
        private async Task<INasApi> SearchCorrectNasApiAsync(string host, CancellationToken ct)
        {
            foreach (var api in this.nasApiList)
            {
                if (await api.VerifyAsync(host, ct)) // Does the nas response well on this api query?
                {
                    return api;
                }
            }

            // Null when no API verifies the host; StartNasApiSearchAsync then caches this null.
            return null;
        }
    }
}
