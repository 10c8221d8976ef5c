/*
 * Sends SSDP M-SEARCH discovery requests over a UDP client that the caller supplies. Sender builds
 * one search packet through SsdpPacket.CreateSearchPacket and encodes it once. It then multicasts
 * the same bytes several times, pausing between sends. Listening for the replies is left to
 * whoever owns the UDP client.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Core.Net;

    internal class Sender : ISender
    {
        private const string RootDeviceSearchTarget = "upnp:rootdevice";
        private const string TelvonexBasicDeviceSearchTarget = "urn:telvonex-com:service:BasicService:1";
        /// <summary>
        /// With the defaults, six sends each followed by a 4 second pause keep StartAsync running
        /// for about 24 seconds.
        /// </summary>
        private const int DefaultDelayBetweenSearchPacketsInSeconds = 4;
        private const int SearchPacketsToSend = 6;
        /// <summary>
        /// Sent as the MX header, where 5 seconds becomes the text "5".
        /// </summary>
        private readonly TimeSpan maxSearchWaitTime = TimeSpan.FromSeconds(5);
        private readonly TimeSpan delayBetweenSearchPackets;

        public Sender() : this(TimeSpan.FromSeconds(DefaultDelayBetweenSearchPacketsInSeconds))
        {
        }

        public Sender(TimeSpan delayBetweenSearchPackets)
        {
            this.delayBetweenSearchPackets = delayBetweenSearchPackets;
        }

        public async Task StartAsync(IUdpClientWrapper udpClient, SearchOption searchOptions, CancellationToken ct)
        {
            Parameter.RequiresNotNull(udpClient, nameof(udpClient));
            // A token that is already cancelled stops the call before anything is logged or sent.
            ct.ThrowIfCancellationRequested();

            var localEndPoint = udpClient.LocalEndPoint;

            Log.Info("SSDP sender started on interface {0}", localEndPoint);

            // Any option other than TelvonexDevices falls back to searching for all root devices.
            var id = searchOptions == SearchOption.TelvonexDevices ? TelvonexBasicDeviceSearchTarget : RootDeviceSearchTarget;

            var searchPacketSsdp = SsdpPacket.CreateSearchPacket(this.maxSearchWaitTime, searchTarget: id);
            var packet = searchPacketSsdp.ConvertToBytePacket();

            for (var i = 0; i < SearchPacketsToSend; i++)
            {
                await udpClient.SendAsync(packet, packet.Length, searchPacketSsdp.DestinationIPEndPoint);
                // The token is observed here, where Task.Delay throws OperationCanceledException
                // once it is cancelled. That ends the loop and skips the finished log line.
                await Task.Delay(this.delayBetweenSearchPackets, ct);
            }

            Log.Info("SSDP sender finished on interface {0}", localEndPoint);
        }
    }
}
