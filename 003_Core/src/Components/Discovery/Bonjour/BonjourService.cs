using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Core.Components.Discovery;

namespace Core.Components.Discovery.Bonjour
{
    /// <summary>
    /// Implementation of the Bonjour interface
    /// </summary>
    internal class BonjourService : IBonjourService
    {
        /// <summary>
        /// *.local or DNS-domain multicast address according to RFC 6762
        /// </summary>
        private static readonly IPAddress BonjourMulticastAddress = IPAddress.Parse("224.0.0.251");

        /// <summary>
        /// Corresponding port for multicast dns queries
        /// </summary>
        private const int BonjourPort = 5353;

        /// <summary>
        /// Large buffer size for the UDPClient.
        /// </summary>
        private const int ReceiveBufferSize = 200000;

        /// <summary>
        /// Multicast endpoint for discovery requests.
        /// </summary>
        private static readonly IPEndPoint AnnounceEndPoint = new IPEndPoint(BonjourMulticastAddress, BonjourPort);

        /// <summary>
        /// Pre-Constructed bonjour request packet according to RFC 6762
        /// 
        /// DNS-SD header
        /// 0x00, 0x00, // Transaction ID (always 0 for multicast)
        /// 0x00, 0x00, // Flags
        /// 0x00, 0x01, // Questions (1)
        /// 0x00, 0x00, // Answer RRs
        /// 0x00, 0x00, // Authority RRs
        /// 0x00, 0x00, // Additional RRs
        /// 
        /// Query for "_telvonex-video._tcp.local"
        /// 0x0f, 0x5f, 0x74, 0x65, 0x6c, 0x76, 0x6f, 0x6e, 0x65, 0x78, 0x2d, 0x76, 0x69, 0x64, 0x65, 0x6f,
        /// 0x04, 0x5f, 0x74, 0x63, 0x70,
        /// 0x05, 0x6c, 0x6f, 0x63, 0x61, 0x6c,
        /// 0x00, // Name (NULL)
        /// 0x00, 0x0c, // RR Type (00 0c = PTR)
        /// 0x80, 0x01  // RR Class (IN with unicast response bit set)
        /// </summary>
        private static readonly byte[] AnnounceRequestPacket =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0f, 0x5f, 0x74, 0x65,
            0x6c, 0x76, 0x6f, 0x6e, 0x65, 0x78, 0x2d, 0x76, 0x69, 0x64, 0x65, 0x6f, 0x04, 0x5f, 0x74, 0x63,
            0x70, 0x05, 0x6c, 0x6f, 0x63, 0x61, 0x6c, 0x00, 0x00, 0x0c, 0x80, 0x01
        };

        /// <summary>
        /// Number of announcement packets to send.
        /// </summary>
        private const int AnnoucementCount = 6;

        /// <summary>
        /// Delay between each announcement packet in milliseconds.
        /// </summary>
        private const int AnnoucementDelay = 3000;

        /// <summary>
        /// Parser for Bonjour packets.
        /// </summary>
        private readonly IParser parser;

        /// <summary>
        /// Create Bonjour service
        /// </summary>
        /// <param name="parser">Parser to use to parse Bonjour packets</param>
        public BonjourService(IParser parser)
        {
            this.parser = parser;
        }

        /// <summary>
        /// Send search packets to given network interface and report replies through the progress action.
        /// </summary>
        /// <param name="networkInterface">Computer's network interface to send Observer bonjour packets.</param>
        /// <param name="progress">An action to execute whenever a device is found. Note that the action does not have to be thread safe.</param>
        /// <param name="ct">Task's cancellation token.</param>
        /// <returns>A task for the started search process.</returns>
        public async Task StartDiscoveryAsync(IPAddress networkInterface,
            Action<DiscoveredDevice> progress,
            CancellationToken ct)
        {
            try
            {
                var udpClient = CreateUdpClient(networkInterface);
                // The registration closes the socket on cancellation, which is what unblocks the
                // synchronous Receive in the receive task; disposing the registration at the end
                // of the block stops it from closing a client that is no longer in use.
                using (ct.Register(() => CloseClient(udpClient)))
                {
                    var packetsToProcess = new BlockingCollection<byte[]>();
                    var receiveTask = LongRunningTask.Run(() => ReceiveAnnouncements(udpClient, networkInterface, packetsToProcess, ct));
                    // The collection is disposed only after the consumer finishes, so the receive
                    // task may still call CompleteAdding on a disposed collection, which is why
                    // that call catches ObjectDisposedException.
                    var processTask = LongRunningTask.Run(() => ProcessData(networkInterface, packetsToProcess, progress, ct)).Finally(packetsToProcess.Dispose);
                    var sendTask = SendSearchPacketsAsync(udpClient, ct);

                    // Completion waits for all three tasks; after the send loop ends, receiving
                    // and processing keep running until the token cancels and closes the socket.
                    await Task.WhenAll(receiveTask, processTask, sendTask);
                }
            }
            catch (SocketException e)
            {
                // Socket errors from creating the client or joining the group end the search
                // quietly for this interface instead of failing the caller.
                Log.Warn("Socket exception while searching {0}", e);
            }   
        }

        /// <summary>
        /// Send search packets a couple of times with some interval. We try to detect devices
        /// even if some packets are lost. We need to respond to search request packets because of the reason,
        /// that some routers filter out the packets sent on all interfaces, and we can't receive them back.
        /// </summary>
        /// <param name="udpClient">UDP client to use</param>
        /// <param name="ct">Task's cancellation token</param>
        private static async Task SendSearchPacketsAsync(UdpClient udpClient, CancellationToken ct)
        {
            try
            {
                for (var i = 0; i < AnnoucementCount; ++i)
                {
                    await SendAnnouncementAsync(udpClient);
                    // With 6 packets and 3000 ms between them, the send loop takes about 18
                    // seconds, since a delay also follows the last packet; cancelling during a
                    // delay ends the loop early.
                    await Task.Delay(AnnoucementDelay, ct);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Search stopped while sending packets.");
            }
            catch (SocketException e)
            {
                Log.Warn("Announcement requests failed {0}.", e);
            }
            catch (ObjectDisposedException)
            {
                Log.Info("Announcement closed.");
            }
            catch (NullReferenceException)
            {
                Log.Info("Announcement closed.");
            }
        }

        /// <summary>
        /// Closes UDP client
        /// </summary>
        /// <param name="udpClient">Client to close</param>
        private static void CloseClient(UdpClient udpClient)
        {
            try
            {
                udpClient.Close();
            }
            catch (SocketException e)
            {
                Log.Debug("Problems when closing udp client, may occur normally {0}", e);
            }
            catch (NullReferenceException)
            {
                Log.Debug("Problems when closing udp client, may occur normally");
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("Exception when closing udp client, may occur normally");
            }
        }

        /// <summary>
        /// Creates UDP client and joins to multicast group
        /// </summary>
        /// <param name="networkInterface">Network interface to listen</param>
        /// <returns>UDP client</returns>
        private static UdpClient CreateUdpClient(IPAddress networkInterface)
        {
            UdpClient udpClient = null;
            try
            {
                // Binding to port 0 on the given interface address lets the system pick a free
                // local port, so replies are expected as unicast because of the response bit set
                // in the query class.
                udpClient = new UdpClient(new IPEndPoint(networkInterface, 0));
                udpClient.Client.ReceiveBufferSize = ReceiveBufferSize;
                // Joining on the given interface restricts multicast reception to that interface
                // rather than the system default.
                udpClient.JoinMulticastGroup(BonjourMulticastAddress, networkInterface);

                // Clearing the local before returning means the finally block closes the client
                // only when construction or the group join threw.
                var tmp = udpClient;
                udpClient = null;
                return tmp;
            }
            finally
            {
                if (udpClient != null)
                {
                    try
                    {
                        udpClient.Close();
                    }
                    catch (SocketException e)
                    {
                        Log.Warn("Socket exception when closing the UDP client: {0}", e);
                    }
                    catch (ObjectDisposedException e)
                    {
                        Log.Warn("Socket exception when disposing the UDP client: {0}", e);
                    }
                    catch (NullReferenceException e)
                    {
                        Log.Warn("Null reference exception when closing the UDP client: {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Sends search packet asynchronously
        /// </summary>
        /// <param name="udpClient">Client to use when sending packet</param>
        private static async Task SendAnnouncementAsync(UdpClient udpClient)
        {
            await Task<int>.Factory.FromAsync<byte[], int, IPEndPoint>(udpClient.BeginSend,
                                         udpClient.EndSend,
                                         AnnounceRequestPacket,
                                         AnnounceRequestPacket.Length,
                                         AnnounceEndPoint,
                                         null);
        }

        /// <summary>
        /// Receives announcements from the network
        /// </summary>
        /// <param name="udpClient">UDP client to use</param>
        /// <param name="networkInterface">Network interface that is listened</param>
        /// <param name="packetsToProcess">Collection to store packets to</param>
        /// <param name="ct">Task's cancellation token</param>
        private static void ReceiveAnnouncements(UdpClient udpClient, IPAddress networkInterface, BlockingCollection<byte[]> packetsToProcess, CancellationToken ct)
        {
            Log.Debug("Receive announcements started");
            IPEndPoint anyEndPoint = null;
            try
            {
                try
                {
                    // Cancellation is normally observed through the socket being closed, because
                    // Receive blocks and this check runs only between packets.
                    while (!ct.IsCancellationRequested)
                    {
                        // Apparently the receive is not removing an old anyEndPoint
                        // before storing the new one, at least whey using Unity. So
                        // to avoid an exception, we recreate the anyEndPoint each receive.
                        anyEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        // Passing the token to Add makes a cancelled add throw
                        // OperationCanceledException instead of queueing the packet.
                        packetsToProcess.Add(udpClient.Receive(ref anyEndPoint), ct);
                    }
                }
                catch (ObjectDisposedException)
                {
                    Log.Debug("Socket was closed");
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("Collection was canceled");
                }
                catch (NullReferenceException)
                {
                    Log.Debug("Socket was closed");
                }
                catch (InvalidOperationException e)
                {
                    Log.Warn("Retrieving data from socket failed: {0}", e);
                }
                catch (SocketException e)
                {
                    // Interrupted and Shutdown are treated as the normal result of closing the
                    // client during a blocking receive; any other code is logged as a real
                    // failure.
                    if (e.SocketErrorCode == SocketError.Interrupted || e.SocketErrorCode == SocketError.Shutdown)
                    {
                        // if the blocking call Receive(...) is interrupted by closing the client it raises in .NET 3.5
                        // System.Net.Sockets.SocketException with ErrorCode == SocketError.Interrupted and
                        // alternatively in .NET 4.0 System.Net.Sockets.SocketException with ErrorCode == SocketError.Shutdown
                        Log.Debug("Socket was closed");
                    }
                    else
                    {
                        Log.Warn("Retrieving data from socket failed on interface {0}, sender {1}, {2}", networkInterface,
                                 anyEndPoint, e);
                    }
                }
            }
            finally
            {
                try
                {
                    // Marking the collection complete on every exit path lets the consumer leave
                    // its Take loop instead of waiting forever.
                    packetsToProcess.CompleteAdding();
                }
                catch (ObjectDisposedException)
                {
                    Log.Debug("Collection was closed");
                }
            }
            Log.Debug("Receive announcements completed");
        }

        /// <summary>
        /// Parses and handles incoming announcements
        /// </summary>
        /// <param name="networkInterface">Network interface that is listened</param>
        /// <param name="packetsToProcess">Collection to parse packets from</param>
        /// <param name="progress">Action to store results to</param>
        /// <param name="ct">Task's cancellation token</param>
        private void ProcessData(IPAddress networkInterface,
                                 BlockingCollection<byte[]> packetsToProcess,
                                 Action<DiscoveredDevice> progress,
                                 CancellationToken ct)
        {
            Log.Debug("Process data started");
            try
            {
                // IsCompleted is true only once adding has been completed and the queue is empty,
                // so packets queued before completion are still processed.
                while (!packetsToProcess.IsCompleted)
                {
                    // Take throws InvalidOperationException when the collection completes while
                    // waiting, which ends the loop through the catch below.
                    var packet = packetsToProcess.Take(ct); // throws if closed
                    var device = TryParseBonjourPacket(networkInterface, packet);
                    if (device != null)
                        progress(device);
                }
            }
            catch (InvalidOperationException)
            {
                Log.Debug("No more data to process");
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Collection was canceled");
            }
            Log.Debug("Process data completed");
        }

        /// <summary>
        /// Tries to parse Bonjour packet
        /// </summary>
        /// <param name="networkInterface">Network interface that is listened</param>
        /// <param name="packet">The data received</param>
        /// <returns>Bonjour device packet</returns>
        private DiscoveredDevice TryParseBonjourPacket(IPAddress networkInterface, byte[] packet)
        {
            try
            {
                // A null result means the packet is not a device announcement and is dropped
                // silently; only FormatException counts as a parse failure.
                var bonjourDevice = parser.Parse(packet);
                if (bonjourDevice != null)
                {
                    // Every device is tagged with the interface it was found on, so the same
                    // camera seen on two interfaces yields two unequal devices.
                    return new DiscoveredDevice(bonjourDevice.Address, bonjourDevice.SerialNumber, networkInterface, bonjourDevice.LinkLocal);
                }
            }
            catch (FormatException e)
            {
                Log.Debug("Failed to parse bonjour packet. {0}", e);
            }
            return null;
        }
    }
}
