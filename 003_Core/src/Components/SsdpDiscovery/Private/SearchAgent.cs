/*
 * Runs one SSDP search for a local address by starting two receivers at once and awaiting both.
 * The unicast receiver is bound to that address on port 0 and also sends the search requests. The
 * multicast receiver is bound to every interface on the SSDP multicast port. Both report datagrams
 * through the same callback and stop on the same token.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Core.Net;

    internal class SearchAgent : ISearchAgent
    {
        private readonly Func<IPEndPoint, IPAddress, IReceiver> receiverProvider;

        public SearchAgent(Func<IPEndPoint, IPAddress, IReceiver> receiverProvider)
        {
            Parameter.RequiresNotNull(receiverProvider, "receiverProvider");

            this.receiverProvider = receiverProvider;
        }

        public async Task SearchAsync(IPAddress address, Action<UdpResponse> reportUdpResponseAction, SearchOption searchOptions, CancellationToken ct)
        {
            Log.Info("Starting SSDP discovery for local IP address {0}", address);

            // Port 0 lets the operating system pick a free port, and the null multicast address
            // makes this receiver the one that sends requests.
            var unicastReceiver = this.receiverProvider(new IPEndPoint(address, 0), null);
            var multicastEndpoint = SsdpConstants.SsdpMulticastEndpoint();
            var multicastReceiver = this.receiverProvider(new IPEndPoint(IPAddress.Any, multicastEndpoint.Port), multicastEndpoint.Address);

            var unicastReceiverTask = unicastReceiver.StartAnnouncementRequestAsync(reportUdpResponseAction, searchOptions, ct);
            var multicastReceiverTask = multicastReceiver.StartAnnouncementRequestAsync(reportUdpResponseAction, searchOptions, ct);

            await TaskEx.WhenAll(unicastReceiverTask, multicastReceiverTask);

            Log.Info("SSDP discovery finished for local IP address {0}", address);
        }
    }
}
