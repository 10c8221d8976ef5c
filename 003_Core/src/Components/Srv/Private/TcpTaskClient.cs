/*
 * Sends a DNS request over TCP to port 53 and returns the raw response bytes. The public method
 * checks its arguments, copies the data once, and runs a private sequence: connect, write a
 * two-byte big-endian length followed by the payload, then read a two-byte length and exactly that
 * many response bytes. Failures from this sequence are translated, with null reference,
 * disposed-object and invalid-operation errors becoming OperationCanceledException, and IO and
 * socket errors becoming DataStreamingException.
 */
namespace Core.Components.Srv.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Core.Net;

    /// <summary>
    /// TCP based client implementation for Srv record resolution protocol.
    /// </summary>
    internal class TcpTaskClient : ITcpTaskClient
    {
        private const int DefaultDnsPort = 53;

        /// <summary>
        /// Writes a request to the DNS and reads a response from it.
        /// </summary>
        /// <param name="dnsAddress">DNS address that serves DNS requests.</param>
        /// <param name="data">Request data to be sent.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Task with DNS response as data bytes.
        /// </returns>
        public async Task<IEnumerable<byte>> WriteAndReadAsync(string dnsAddress, IEnumerable<byte> data, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(dnsAddress, nameof(dnsAddress));
            Parameter.RequiresNotNull(data, nameof(data));

            // Enumerates the caller's sequence once, because both the length prefix and the
            // payload write need the same fixed bytes.
            var dataArray = data.ToArray();

            try
            {
                return await WriteAndReadDataAsync(dnsAddress, dataArray, ct);
            }
            catch (NullReferenceException ex)
            {
                Log.Debug("Encountered null reference: {0}", ex);
                // Closing the client on cancellation can surface as one of these errors, so the
                // caller sees them as cancellation rather than as a streaming failure.
                throw new OperationCanceledException();
            }
            catch (ObjectDisposedException)
            {
                Log.Info("Socket closed.");
                throw new OperationCanceledException();
            }
            catch (InvalidOperationException)
            {
                throw new OperationCanceledException();
            }
            catch (System.IO.IOException ex)
            {
                throw new DataStreamingException("IO exception", ex);
            }
            catch (SocketException ex)
            {
                throw new DataStreamingException("Socket exception", ex);
            }
        }

        private static async Task<IEnumerable<byte>> WriteAndReadDataAsync(string dnsAddress, byte[] dataArray, CancellationToken ct)
        {
            // Each call opens its own connection and disposes it once the response is read, so no
            // socket outlives a request.
            using (var client = new TcpClient())
            {
                await ConnectAsync(client, dnsAddress, DefaultDnsPort, ct);
                var stream = client.GetStream();
                Log.Debug("Writing SRV request to {0} using TCP.", dnsAddress);
                await WriteDataLengthAsync(stream, dataArray.Length, ct);
                await StreamEx.WriteAsyncEx(stream, dataArray, 0, dataArray.Length, ct);

                Log.Debug("Reading SRV TCP response.");
                var length = await GetPacketSizeAsync(stream, ct);
                var responseData = await StreamEx.ReadDataAsync(stream, length, ct);
                return responseData;
            }
        }

        private static async Task ConnectAsync(TcpClient tcpClient, string address, int port, CancellationToken ct)
        {
            // FromAsync takes no token, so cancellation closes the client, which makes the pending
            // connect fail. Disposing the registration after the connect ends stops a later
            // cancellation from closing it through this path.
            using (ct.Register(tcpClient.Close))
            {
                await Task.Factory.FromAsync(
                        tcpClient.BeginConnect,
                        tcpClient.EndConnect,
                        address,
                        port,
                        null);
            }
        }

        private static async Task WriteDataLengthAsync(NetworkStream stream, int dataLength, CancellationToken ct)
        {
            var lengthArray = new byte[2];
            // Only the low 16 bits are sent, high byte first; for example, a length of 300 is
            // written as 0x01, 0x2C.
            lengthArray[0] = (byte)((dataLength >> 8) & 0xff);
            lengthArray[1] = (byte)(dataLength & 0xff);
            await StreamEx.WriteAsyncEx(stream, lengthArray, 0, lengthArray.Length, ct);
        }

        private static async Task<int> GetPacketSizeAsync(NetworkStream stream, CancellationToken ct)
        {
            var lengthArray = await StreamEx.ReadDataAsync(stream, 2, ct);
            var lengthList = lengthArray.ToList();
            // Shift binds tighter than OR, so bytes 0x01, 0x2C give (1 << 8) | 44 = 300.
            return lengthList[0] << 8 | lengthList[1];
        }
    }
}
