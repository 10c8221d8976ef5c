/*
 * Listens for SSDP traffic on one local endpoint and hands every received UDP datagram to a
 * caller-supplied callback. StartAnnouncementRequestAsync creates the UDP client, registers a
 * cancellation callback that closes it, then runs the blocking receive loop alongside the sender
 * and awaits both. With a multicast address the client joins that group and nothing is sent.
 * Without one, the sender uses the same client, so replies to its requests arrive at this
 * receiver. Cancellation ends the work by closing the socket, and the disposal or interruption
 * errors that follow are logged rather than rethrown.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;

    using Core.Net;

    internal class Receiver : IReceiver
    {
        /// <summary>
        /// Multicast hop limit applied to every client this class creates, whether or not it joins
        /// a group.
        /// </summary>
        private const int IpMulticastTimeToLive = 64;

        private readonly ISender sender;

        private readonly IPEndPoint networkInterface;

        private readonly IPAddress multicastAddress;

        private readonly Func<EndPoint, IUdpClientWrapper> udpClientWrapperProvider;

        /// <summary>
        /// A null multicastAddress makes this a unicast receiver that also runs the sender; a
        /// non-null one makes it a listen-only multicast receiver.
        /// </summary>
        public Receiver(ISender sender, Func<EndPoint, IUdpClientWrapper> udpClientWrapperProvider, IPEndPoint networkInterface, IPAddress multicastAddress = null)
        {
            this.sender = sender;
            this.udpClientWrapperProvider = udpClientWrapperProvider;
            this.networkInterface = networkInterface;
            this.multicastAddress = multicastAddress;
        }

        private bool IsUsingMulticast
        {
            get
            {
                return this.multicastAddress != null;
            }
        }

        public async Task StartAnnouncementRequestAsync(Action<UdpResponse> reportUdpResponseAction, SearchOption searchOptions, CancellationToken ct)
        {
            Parameter.RequiresNotNull(reportUdpResponseAction, "reportUdpResponseAction");
            // Checked before any socket exists, so an already-cancelled token throws
            // OperationCanceledException here instead of creating a client only to close it.
            ct.ThrowIfCancellationRequested();
            Log.Info("SSDP receiver started on interface: {0}", this.networkInterface);

            try
            {
                var udpClient = this.CreateUdpClient();
                // Disposing the registration when the block ends detaches the close callback once
                // both tasks have finished.
                using (this.RegisterCancellationAction(udpClient, ct))
                {
                    var receiverTask = this.StartReceiverTasksAsync(udpClient, reportUdpResponseAction, ct);
                    var senderTask = this.StartSenderTaskAsync(udpClient, searchOptions, ct);
                    // Completes only when both the receive loop and the sender have ended; an
                    // exception from either surfaces here and falls into the handlers below.
                    await TaskEx.WhenAll(receiverTask, senderTask);
                    Log.Info("SSDP receiver and sender have finished: {0}", this.networkInterface);
                }
            }
            catch (SecurityException sex)
            {
                Log.Warn("Socket binding failed {0}", sex);
                throw new SsdpException("Security error, {0}", sex);
            }
            catch (ObjectDisposedException oex)
            {
                // Closing the client from the cancellation callback can make a waiting Receive
                // fail with a disposal error, so this is swallowed as a normal stop.
                Log.Info("Exception when closed udp client, may occur normally: {0}", oex);
            }
            catch (SocketException ex)
            {
                // Any socket error other than an interruption or shutdown is logged and rethrown
                // wrapped in SsdpException.
                if (IsSocketShutdownException(ex))
                {
                    Log.Info("Socket was closed");
                }
                else
                {
                    Log.Warn("Retrieving data from socket failed interface {0}, {1}", this.networkInterface, ex);
                    throw new SsdpException("Socket error, {0}", ex);
                }
            }
        }

        private Task StartReceiverTasksAsync(
            IUdpClientWrapper udpClient, Action<UdpResponse> reportUdpResponseAction, CancellationToken ct)
        {
            // Wraps the blocking receive loop in a task so it can be awaited together with the
            // sender.
            return LongRunningTask.Run(() =>
                {
                    this.ReceiveAnnouncements(udpClient, reportUdpResponseAction, ct);
                });
        }

        private async Task StartSenderTaskAsync(IUdpClientWrapper udpClient, SearchOption searchOptions, CancellationToken ct)
        {
            // Only the unicast receiver sends search requests; for a multicast receiver this task
            // completes at once.
            if (!this.IsUsingMulticast)
            {
                await this.sender.StartAsync(udpClient, searchOptions, ct);
            }
        }

        private CancellationTokenRegistration RegisterCancellationAction(IUdpClientWrapper udpClient, CancellationToken ct)
        {
            // Closing the client releases a Receive that is waiting when cancellation arrives;
            // errors from a client that is already closed or disposed are logged and ignored.
            return ct.Register(() =>
                {
                    try
                    {
                        udpClient.Close();
                        Log.Debug("SSDP receiver stopped on interface: {0}", this.networkInterface);
                    }
                    catch (SocketException sex)
                    {
                        // ok
                        Log.Info("Problems when closing udp client, may occur normally: {0}", sex);
                    }
                    catch (ObjectDisposedException dex)
                    {
                        // ok
                        Log.Info("Problems when closing udp client, may occur normally: {0}", dex);
                    }
                });
        }

        private IUdpClientWrapper CreateUdpClient()
        {
            var udpClient = this.udpClientWrapperProvider(this.networkInterface);
            udpClient.SetIPMulticastTimeToLive(IpMulticastTimeToLive);

            if (this.IsUsingMulticast)
            {
                // Group membership uses the address of the endpoint this client was created for as
                // the local interface.
                udpClient.JoinMulticastGroup(this.multicastAddress, this.networkInterface.Address);
            }

            return udpClient;
        }

        private void ReceiveAnnouncements(IUdpClientWrapper udpClient, Action<UdpResponse> reportUdpResponseAction, CancellationToken ct)
        {
            Log.Debug("Receive announcements started on interface {0}, multicast address {1}", this.networkInterface, this.IsUsingMulticast ? this.multicastAddress.ToString() : "not used");
            // The token is checked only between datagrams; a Receive already waiting ends only
            // when data arrives or the cancellation callback closes the client.
            while (!ct.IsCancellationRequested)
            {
                var response = udpClient.Receive();
                // An exception thrown by the callback ends the loop and propagates through the
                // awaited receive task.
                reportUdpResponseAction(response);
            }

            Log.Debug("Receive announcements completed on interface {0}", this.networkInterface);
        }

        private static bool IsSocketShutdownException(Exception exception)
        {
            // Only called from the SocketException handler, so the cast failure path is not
            // reached there.
            var socketException = exception as SocketException;
            if (socketException == null)
            {
                throw new InvalidCastException("The exception is not an socket exception");
            }

            // Interrupted and Shutdown are the codes treated as a normal closing of the socket.
            return socketException.SocketErrorCode == SocketError.Interrupted
                   || socketException.SocketErrorCode == SocketError.Shutdown;
        }
    }
}
