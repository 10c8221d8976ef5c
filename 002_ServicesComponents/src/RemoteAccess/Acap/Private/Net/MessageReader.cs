/*
 * Reads one answer frame. It reads a 5-byte header first, then exactly as many payload bytes as
 * the header's length gives. ReadExactlyAsync loops because a single stream read may return fewer
 * bytes than were asked for.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;

    using Services.Components.RemoteAccess.Private;

    internal class MessageReader : IMessageReader
    {
        public async Task<SetupResponse> ReadAsync(IStreamWrapper stream, CancellationToken ct)
        {
            Parameter.RequiresNotNull(stream, nameof(stream));

            var header = await ReadExactlyAsync(stream, 5, ct);
            // Header bytes 1 to 4 are turned from network order into the length. For example, a
            // header of 00 00 00 00 05 gives a 5-byte payload, and a length of 0 gives an empty
            // payload without reading.
            var message = await ReadExactlyAsync(stream, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 1)), ct);
            // Only a code byte of 0 is Success; every other value maps to Error.
            return new SetupResponse(header[0] == 0 ? ResponseCode.Success : ResponseCode.Error, message);
        }

        private static async Task<byte[]> ReadExactlyAsync(IStreamWrapper stream, int length, CancellationToken ct)
        {
            var buffer = new byte[length];
            for (var read = 0; read < length;)
            {
                var count = await stream.ReadAsync(buffer, read, length - read, ct);
                // A zero-byte read means the add-on closed the stream before the whole frame
                // arrived.
                if (count == 0)
                {
                    throw new RemoteAccessSetupException("The Remote Access ACAP closed the connection");
                }

                read += count;
            }

            return buffer;
        }
    }
}
