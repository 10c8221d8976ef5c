/*
 * Wraps IListNetShares and drops share names ending in a dollar sign, so callers see only names
 * without that suffix. Errors from the underlying listing propagate unchanged through the await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace Core.Components.Shares.Private
{
    internal class ListSharesClient : IListSharesClient
    {
        private const string HiddenShareNamePostFix = "$";
        private readonly IListNetShares listNetShares;

        public ListSharesClient(IListNetShares listNetShares)
        {
            this.listNetShares = listNetShares;
        }

        public async Task<IEnumerable<string>> ListSharesAsync(string address, string userName, string password)
        {
            var shares = await listNetShares.ListAllNetworkSharesAsync(address, userName, password);

            // The comparison is ordinal, and the filter is deferred, so it runs when the result is
            // enumerated.
            return shares.Where(share => !share.EndsWith(HiddenShareNamePostFix, StringComparison.Ordinal));
        }
    }
}
