/*
 * Wraps a UdpClient whose socket is created lazily. The first member that touches the client
 * builds it, sets the receive buffer size and address reuse, and binds it to the endpoint given to
 * the constructor. Every later call works on that one cached socket. Multicast join and drop,
 * Receive and Dispose check a shared disposed flag first, while SendAsync instead maps disposal
 * failures to a SocketException.
 */
namespace Core.Net
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;

    public class UdpClientWrapper : IUdpClientWrapper
    {
        /// <summary>
        /// Kernel receive buffer size in bytes, applied before binding so more datagrams can queue
        /// between Receive calls.
        /// </summary>
        private const int ReceiveBufferSize = 500000;

        /// <summary>
        /// Built on first access to Value; with the default Lazy mode the factory runs at most
        /// once, and its result is shared by all members.
        /// </summary>
        private readonly Lazy<UdpClient> udpClient;

        /// <summary>
        /// Set by Dispose and checked by ThrowIfDisposed and by Dispose itself, so a second Dispose
        /// does nothing.
        /// </summary>
        private bool isDisposed;

        public UdpClientWrapper(EndPoint localEndPoint)
        {
            udpClient = new Lazy<UdpClient>(() =>
            {
                UdpClient createdClient = null;

                try
                {
                    createdClient = new UdpClient();

                    createdClient.Client.ReceiveBufferSize = ReceiveBufferSize;
                    // Address reuse must be set before Bind to take effect; it lets several
                    // sockets bind the same local address and port.
                    createdClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    createdClient.Client.Bind(localEndPoint);

                    // Clearing createdClient hands ownership to the Lazy. The finally block then
                    // closes only a client whose setup threw, and the original exception still
                    // reaches whichever caller touched Value.
                    var result = createdClient;
                    createdClient = null;
                    return result;
                }
                finally
                {
                    if (createdClient != null)
                    {
                        // Close failures are logged and swallowed so they do not replace the setup
                        // exception that is propagating.
                        try
                        {
                            createdClient.Close();
                        }
                        catch (SocketException exception)
                        {
                            Log.Warn("Socket exception when closing the UDP client: {0}", exception);
                        }
                        catch (ObjectDisposedException exception)
                        {
                            Log.Warn("Socket exception when disposing the UDP client: {0}", exception);
                        }
                        catch (NullReferenceException exception)
                        {
                            Log.Warn("Null reference exception when closing the UDP client: {0}", exception);
                        }
                    }
                }
            });
        }

        public EndPoint LocalEndPoint
        {
            get
            {
                // Reading this property creates and binds the socket if no member has done so yet.
                return udpClient.Value.Client.LocalEndPoint;
            }
        }

        public void Close()
        {
            udpClient.Value.Close();
        }

        public void DropMulticastGroup(IPAddress multicastAddress)
        {
            ThrowIfDisposed();

            udpClient.Value.DropMulticastGroup(multicastAddress);
        }

        public void JoinMulticastGroup(IPAddress multicastAddress, IPAddress localAddress)
        {
            ThrowIfDisposed();

            udpClient.Value.JoinMulticastGroup(multicastAddress, localAddress);
        }

        public void SetIPMulticastTimeToLive(int ipMulticastTimeToLive)
        {
            // Applies the multicast time-to-live at the IP level, limiting how many router hops
            // outgoing multicast datagrams may cross.
            udpClient.Value.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ipMulticastTimeToLive);
        }

        /// <summary>
        /// Sends the first numberOfBytes bytes of data.
        /// </summary>
        public async Task<int> SendAsync(byte[] data, int numberOfBytes, IPEndPoint endpoint)
        {
            try
            {
                Log.Debug("Sending announcement on interface {0}", udpClient.Value.Client.LocalEndPoint);

                // Adapts the BeginSend/EndSend pair into a task whose result is the number of
                // bytes sent; only the first numberOfBytes of data go out.
                return await Task<int>.Factory.FromAsync(udpClient.Value.BeginSend, udpClient.Value.EndSend, data, numberOfBytes, endpoint, null);
            }
            catch (ObjectDisposedException)
            {
                // A closed or disposed client surfaces as ObjectDisposedException or
                // NullReferenceException, and both are rethrown as the same SocketException so
                // callers handle a single type.
                throw new SocketException(10058);
            }
            catch (NullReferenceException)
            {
                throw new SocketException(10058);
            }
        }

        public UdpResponse Receive()
        {
            ThrowIfDisposed();

            // Placeholder endpoint that Receive overwrites with the sender's address and port.
            var emptyEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // Blocks until one datagram arrives and returns its full payload.
            var result = udpClient.Value.Receive(ref emptyEndPoint);
            return new UdpResponse(result, emptyEndPoint);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
	
	    /// <summary>
	    /// Note that for this method to be truly usable, base.Dispose(disposing) must be called
	    /// inside of the method that's overriding it.
	    /// </summary>
	    /// <param name="disposing">
	    /// Do any cleanup.
	    /// </param>
	    protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the socket is closed only once.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // This releases the unmanaged resources.
                udpClient.Value.Close();
            }

            isDisposed = true;
        }
	
	    /// <summary>
	    /// Call this method from instance methods that should not be called after this class has been disposed.
	    /// </summary>
	    private void ThrowIfDisposed()
	    {
	        if (isDisposed)
	        {
	            // Uses the runtime type name, so a subclass reports its own name.
	            throw new ObjectDisposedException(GetType().FullName);
	        }
	    }
    }
}
