/*
 * Covers share listing: with the default container the Win32 share call cannot be loaded, and with
 * a stub lister the hidden shares are filtered out.
 */
namespace Tests.Core.Shares
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Components.Shares;
    using global::Core.Components.Shares.Private;

    using Xunit;

    public class ListSharesClientTests
    {
        [Fact]
        public void WithoutTheWin32NetApiListingEndsInAListSharesException()
        {
            using (var container = Container.Build())
            {
                // The wrapped failure is a ListSharesException whose inner exception is the
                // DllNotFoundException from loading the library.
                var failed = Assert.Throws<AggregateException>(() => container.Resolve<IListSharesClient>().ListSharesAsync("127.0.0.1", "nas\\admin", "secret").Wait());

                var failure = Assert.IsType<ListSharesException>(failed.InnerException);
                Assert.IsType<DllNotFoundException>(failure.InnerException);
            }
        }

        [Fact]
        public void HiddenSharesAreLeftOut()
        {
            var client = new ListSharesClient(new NetShares());

            // The stub returns four names; the two ending in "$" are dropped, and the others keep
            // their order.
            Assert.Equal(new[] { "recordings", "backup" }, client.ListSharesAsync("127.0.0.1", "admin", "secret").Result);
        }

        private sealed class NetShares : IListNetShares
        {
            public Task<IEnumerable<string>> ListAllNetworkSharesAsync(string address, string userName, string password)
            {
                return Task.FromResult<IEnumerable<string>>(new[] { "recordings", "C$", "ADMIN$", "backup" });
            }
        }
    }
}
