/*
 * Abstraction over a bound UDP socket. It joins and leaves multicast groups, sets the multicast
 * time-to-live and sends datagrams asynchronously. It receives one datagram at a time as a
 * UdpResponse holding its bytes and sender, and disposing it releases the socket.
 */
namespace Core.Net
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    public interface IUdpClientWrapper : IDisposable
    {
        EndPoint LocalEndPoint { get; }

        void Close();

        void DropMulticastGroup(IPAddress multicastAddress);

        void JoinMulticastGroup(IPAddress multicastAddress, IPAddress localAddress);

        void SetIPMulticastTimeToLive(int ipMulticastTimeToLive);

        Task<int> SendAsync(byte[] data, int numberOfBytes, IPEndPoint endpoint);
        
        UdpResponse Receive();
    }
}
