namespace Core.Components.Srv.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Used to do UDP requests, writing data and reading data
    /// </summary>
    internal class UdpTaskClient : IUdpTaskClient
    {
        #region Constants and Fields

        /// <summary>
        /// Sets the default DNS port
        /// </summary>
        private const int DefaultDnsPort = 53;

        #endregion

        #region IUdpTaskClient Members

        /// <summary>
        /// Sends a message to a host and retrieves the response
        /// </summary>
        /// <param name="dnsAddress">Host name to which to send the message</param>
        /// <param name="data">Sets the message to send to the host</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>Response from the host</returns>
        public async Task<IEnumerable<byte>> WriteAndReadAsync(string dnsAddress, IEnumerable<byte> data, CancellationToken ct)
        {
            // dnsAddress must be a literal IP address, since IPAddress.Parse below does no name
            // resolution and throws FormatException for a host name.
            Parameter.RequiresNotNullOrWhiteSpace(dnsAddress, "dnsAddress");
            Parameter.RequiresNotNull(data, "data");

            // Materialised once so the byte count used for sending matches the bytes actually
            // sent, even if the sequence is lazy.
            byte[] dataArray = data.ToArray();
            // The port is always 53; callers can choose only the server address, not the port.
            var ipEndPoint = new IPEndPoint(IPAddress.Parse(dnsAddress), DefaultDnsPort);

            // Socket failures are turned into exactly two outcomes: OperationCanceledException for
            // a closed socket, and DataStreamingException for network errors.
            try
            {
                return await WriteAndReadDataAsync(dataArray, ipEndPoint, ct);
            }
            catch (NullReferenceException ex)
            {
                // Cancellation closes the socket while a Begin/End call may be in progress, which
                // can appear as a NullReferenceException, so it is treated as a cancel.
                Log.Debug("Encountered null reference: {0}", ex);
                throw new OperationCanceledException();
            }
            catch (ObjectDisposedException)
            {
                // Closing the client through the cancellation token disposes the socket, so a
                // pending receive ends with this exception.
                Log.Info("Socket closed.");
                throw new OperationCanceledException();
            }
            catch (InvalidOperationException)
            {
                // A closed client can also throw InvalidOperationException, which is likewise
                // reported as cancellation.
                Log.Info("Socket closed.");
                throw new OperationCanceledException();
            }
            catch (SocketException ex)
            {
                // The SocketException is kept as the inner exception so the cause is still
                // available.
                throw new DataStreamingException("Socket exception", ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes data to bytes read async
        /// </summary>
        /// <param name="dataArray">Data as array of bytes</param>
        /// <param name="ipEndPoint">Ip end point</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>A task that represents the work queued to execute in the ThreadPool</returns>
        private static async Task<IEnumerable<byte>> WriteAndReadDataAsync(byte[] dataArray, IPEndPoint ipEndPoint, CancellationToken ct)
        {
            // The order matters: the registration is disposed before the client, so a late cancel
            // cannot close a client that is already disposed.
            using (var udpClient = new UdpClient())
            using (ct.Register(udpClient.Close))
            {
                Log.Debug("Writing SRV request to {0} using UDP.", ipEndPoint.Address);
                await SendDataAsync(udpClient, dataArray, ipEndPoint);
                Log.Debug("Reading SRV UDP response.");
                // The first datagram from any sender is accepted; neither the source nor the
                // transaction id is checked here.
                var readData = await ReadDataAsync(udpClient);
                // No timeout is set, so without cancellation this waits for as long as no reply
                // arrives.
                return readData.AsEnumerable();
            }
        }

        /// <summary>
        /// Reads data from udp client
        /// </summary>
        /// <param name="udpClient">Udp client</param>
        /// <returns>A task that represents the work queued to execute in the ThreadPool</returns>
        private static async Task<byte[]> ReadDataAsync(UdpClient udpClient)
        {
            // The endpoint is only a ref target that EndReceive fills with the sender; its value
            // is never read.
            var endPoint = new IPEndPoint(IPAddress.Any, 0);
            return await Task<byte[]>.Factory.FromAsync(
                (a, b) => udpClient.BeginReceive(a, b), result => udpClient.EndReceive(result, ref endPoint), null, TaskCreationOptions.None);
        }

        /// <summary>
        /// Sends data to a udp client
        /// </summary>
        /// <param name="udpClient">Udp client</param>
        /// <param name="data">The data</param>
        /// <param name="endPoint">The endpoint</param>
        /// <returns>A task that represents the work queued to execute in the ThreadPool</returns>
        private static async Task SendDataAsync(UdpClient udpClient, byte[] data, IPEndPoint endPoint)
        {
            // The number of bytes sent that EndSend returns is discarded.
            await Task<int>.Factory.FromAsync(
                (a, b, c, d, e) => udpClient.BeginSend(a, b, c, d, e), udpClient.EndSend, data, data.Length, endPoint, null);
        }

        #endregion
    }
}
