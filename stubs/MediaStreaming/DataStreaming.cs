// Stand-in for the media streaming SDK's data streaming (Telvonex.MediaStreaming.DataStreaming):
// data channels over TCP sockets and the loopback server socket that accepts them.
namespace Telvonex.MediaStreaming.DataStreaming
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>Reads up to count bytes; gives 0 at the end of the stream.</summary>
    public delegate Task<int> ReadDataAsync(byte[] buffer, int offset, int count, CancellationToken ct);

    /// <summary>Writes all the bytes.</summary>
    public delegate Task WriteDataAsync(byte[] data, CancellationToken ct);

    /// <summary>
    ///     Reading or writing a data channel failed.
    /// </summary>
    [Serializable]
    public class DataStreamingException : Exception
    {
        public DataStreamingException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     No media server answered at the address and port.
    /// </summary>
    [Serializable]
    public class NoContactException : MediaException
    {
        public NoContactException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     A two-way byte channel.
    /// </summary>
    public interface IDataChannel
    {
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct);

        Task WriteAsync(byte[] data, CancellationToken ct);
    }

    /// <summary>
    ///     A data channel that can be closed.
    /// </summary>
    public interface IExtendedDataChannel : IDataChannel
    {
        void Close();
    }

    /// <summary>
    ///     Makes a data channel of a connected socket.
    /// </summary>
    public interface ITcpDataChannelProvider
    {
        IExtendedDataChannel Create(Socket socket);
    }

    public class TcpDataChannelProvider : ITcpDataChannelProvider
    {
        public IExtendedDataChannel Create(Socket socket)
        {
            return new TcpDataChannel(socket);
        }

        private class TcpDataChannel : IExtendedDataChannel
        {
            private readonly NetworkStream stream;

            public TcpDataChannel(Socket socket)
            {
                this.stream = new NetworkStream(socket, true);
            }

            public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct)
            {
                try
                {
                    return await this.stream.ReadAsync(buffer, offset, count, ct).ConfigureAwait(false);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    throw new DataStreamingException("Could not read: " + e.Message, e);
                }
            }

            public async Task WriteAsync(byte[] data, CancellationToken ct)
            {
                try
                {
                    await this.stream.WriteAsync(data, 0, data.Length, ct).ConfigureAwait(false);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    throw new DataStreamingException("Could not write: " + e.Message, e);
                }
            }

            public void Close()
            {
                this.stream.Close();
            }
        }
    }

    /// <summary>
    ///     A listening socket that hands each accepted connection on.
    /// </summary>
    public interface IServerSocket
    {
        void Start();

        IPEndPoint GetLocalEndPoint();
    }

    /// <summary>
    ///     Listens on a free port of the loopback address.
    /// </summary>
    public class ServerSocket : IServerSocket, IDisposable
    {
        private readonly Action<Socket> connectionReceived;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public ServerSocket(Action<Socket> connectionReceived)
        {
            this.connectionReceived = connectionReceived;
        }

        public void Start()
        {
            this.listener.Start();
            Task.Run(this.AcceptAsync);
        }

        public IPEndPoint GetLocalEndPoint()
        {
            return (IPEndPoint)this.listener.LocalEndpoint;
        }

        public void Dispose()
        {
            this.listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = await this.listener.AcceptSocketAsync().ConfigureAwait(false);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                this.connectionReceived(socket);
            }
        }
    }
}
