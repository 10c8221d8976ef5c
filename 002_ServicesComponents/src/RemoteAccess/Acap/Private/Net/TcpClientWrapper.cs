/*
 * Wraps one TcpClient per instance and hands out its network stream through the supplied factory.
 * GetStream needs ConnectAsync to have finished first. Dispose closes the client, and closing the
 * client also closes the stream handed out from it.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     A TCP client whose connect is abandoned (the client closed) on cancellation.
    /// </summary>
    internal class TcpClientWrapper : ITcpClientWrapper
    {
        private readonly TcpClient client = new TcpClient();

        #region Dependencies

        private readonly Func<Stream, IStreamWrapper> streamWrapperFactory;

        #endregion

        public TcpClientWrapper(Func<Stream, IStreamWrapper> streamWrapperFactory)
        {
            this.streamWrapperFactory = streamWrapperFactory;
        }

        public async Task ConnectAsync(IPAddress address, int port, CancellationToken ct)
        {
            // The ConnectAsync overload used takes no token, so registering Close is what lets
            // cancellation abort a pending connect. The registration is disposed afterwards so
            // that a later cancel does not close a client that is already connected.
            using (ct.Register(this.client.Close))
            {
                await this.client.ConnectAsync(address, port);
            }

            // This line is reached only when the connect completed. If cancellation arrived just
            // as it did, the call still ends as cancelled.
            ct.ThrowIfCancellationRequested();
        }

        public IStreamWrapper GetStream()
        {
            return this.streamWrapperFactory(this.client.GetStream());
        }

        public void Dispose()
        {
            this.client.Close();
        }
    }
}
