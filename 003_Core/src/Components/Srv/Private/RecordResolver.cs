/*
 * Resolves an SRV request to a single IP endpoint. Each DNS server reported by the network helper
 * is queried over both TCP and UDP at once. All queries share one token, which cancels when the
 * caller cancels or after 10 seconds. Results are taken in completion order, and the first one
 * that yields a usable address and port wins. The remaining queries are then canceled and awaited.
 * If no result yields an endpoint, a failed result is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Core.Components.Srv.Private;
using Core.Net;

namespace Core.Components.Srv.Private {
    internal class RecordResolver : IRecordResolver {
        private const int ResolveTimeout = 10000;
        private const string EmptyAddress = "0.0.0.0";
        private readonly INetworkHelper networkHelper;
        private readonly ITcpRequestService tcpRequestService;
        private readonly IUdpRequestService udpRequestService;

        public RecordResolver(INetworkHelper networkHelper, ITcpRequestService tcpRequestService,
            IUdpRequestService udpRequestService) {
            this.networkHelper = networkHelper;
            this.tcpRequestService = tcpRequestService;
            this.udpRequestService = udpRequestService;
        }

        public async Task<SrvRecordResult> ResolveSrvRecordAsync(Request srvRequest, CancellationToken ct) {
            Parameter.RequiresNotNull(srvRequest, nameof(srvRequest));
            Log.Info("Start resolve SRV request.");

            var dnsServers = networkHelper.GetComputerDnsServers();
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // 10000 ms is a 10-second limit for the whole lookup across all servers.
            cts.CancelAfter(ResolveTimeout);
            var srvResultTasks = new List<Task<SrvRecord>>();

            foreach(var dnsServer in dnsServers) {
                srvResultTasks.Add(tcpRequestService.MakeSrvRecordRequestAsync(srvRequest, dnsServer, cts.Token));
                srvResultTasks.Add(udpRequestService.MakeSrvRecordRequestAsync(srvRequest, dnsServer, cts.Token));
            }

            while(srvResultTasks.Any()) {
                var finishedTask = await Task.WhenAny(srvResultTasks);
                srvResultTasks.Remove(finishedTask);

                // Reading Result does not block here, because WhenAny only returns a task that has
                // already completed.
                var endPoint = ParseAddress(finishedTask.Result);

                if(endPoint == null) {
                    continue;
                }

                // Cancels the other requests and waits for them, so none is still running after
                // the result is returned.
                cts.Cancel();
                await Task.WhenAll(srvResultTasks);

                Log.Info("Successfully resolved {0}:{1}", endPoint.Address, endPoint.Port);
                return new SrvRecordResult(endPoint);
            }

            Log.Warn("Failed to resolve SRV record.");
            return SrvRecordResult.Failed;
        }

        private static IPEndPoint ParseAddress(SrvRecord result) {
            if(result == null || result.Answer == null) {
                return null;
            }

            // Looks for the additional entry whose domain equals the answer's target, the host the
            // SRV record points to, to get its address.
            var additionalSection = result.AdditionalEntries.FirstOrDefault(a => a.Domain == result.Answer.Target);

            if(additionalSection == null) {
                return null;
            }

            if (result.Answer.Port == 0 || additionalSection.Address.ToString () == EmptyAddress) {
                Log.Info ("Not able to parse result. Port or address is invalid.");
                return null;
            }

            return new IPEndPoint(additionalSection.Address, result.Answer.Port);
        }
    }
}
