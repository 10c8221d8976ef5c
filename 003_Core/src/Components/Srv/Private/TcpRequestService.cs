/*
 * Sends one SRV request to one DNS server over TCP and parses the reply into an SrvRecord.
 * Cancellation and streaming failures are logged and turned into a null result, so the resolver
 * treats them like any unusable answer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Core.Components.Srv.Private;

namespace Core.Components.Srv.Private {
    internal class TcpRequestService : ITcpRequestService {
        private readonly ITcpTaskClient tcpTaskClient;
        private readonly IRecordDataReader recordDataReader;

        public TcpRequestService(ITcpTaskClient tcpTaskClient, IRecordDataReader recordDataReader) {
            this.tcpTaskClient = tcpTaskClient;
            this.recordDataReader = recordDataReader;
        }

        public async Task<SrvRecord> MakeSrvRecordRequestAsync(Request request, string hostName, CancellationToken ct) {
            Parameter.RequiresNotNull(request, nameof(request));
            // hostName is the DNS server to query, as passed in by the resolver.
            Parameter.RequiresNotNullOrWhiteSpace(hostName, nameof(hostName));

            try {
                var responseData = await tcpTaskClient.WriteAndReadAsync(hostName, request.RequestData, ct);
                return recordDataReader.ParseData(responseData);
            } catch (OperationCanceledException) {
                Log.Info("SRV record request over TCP was canceled.");
            } catch (DataStreamingException exception) {
                Log.Warn("SRV record request resulted in streaming exception: {0}.", exception);
            }

            // Null means no record. Exceptions of any type other than the two caught above
            // propagate to the caller.
            return null;
        }
    }
}
