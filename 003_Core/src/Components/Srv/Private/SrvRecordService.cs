/*
 * Runs an SRV lookup for a host name. It validates the name, has the request builder turn it into
 * a DNS request, and passes that to the resolver, which returns either an endpoint or a failed
 * result. No state is kept between calls.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Core.Components.Srv.Private;

namespace Core.Components.Srv.Private {
    internal class SrvRecordService : ISrvRecordService {
        private readonly IRequestBuilder requestBuilder;
        private readonly IRecordResolver recordResolver;
        
        public SrvRecordService(IRequestBuilder requestBuilder, IRecordResolver recordResolver) {
            this.requestBuilder = requestBuilder;
            this.recordResolver = recordResolver;
        }

        public async Task<SrvRecordResult> GetSrvRecordAsync(string hostName, CancellationToken ct) {
            // A null or blank name throws here, before any request is built.
            Parameter.RequiresNotNullOrWhiteSpace(hostName, nameof(hostName));

            var request = requestBuilder.GetSrvRequest(hostName);
            return await recordResolver.ResolveSrvRecordAsync(request, ct);
        }
    }
}
