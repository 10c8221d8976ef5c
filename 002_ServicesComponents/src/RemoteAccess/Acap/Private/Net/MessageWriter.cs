/*
 * Frames a request as a 4-byte big-endian length followed by the UTF-8 text of the type name, a
 * space and the message. The whole frame is written in one call.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;

    internal class MessageWriter : IMessageWriter
    {
        public Task WriteAsync(ISetupRequest request, IStreamWrapper stream, CancellationToken ct)
        {
            Parameter.RequiresNotNull(request, nameof(request));
            Parameter.RequiresNotNull(stream, nameof(stream));

            // The enum prints as its name, so an Address request with message "h" becomes "Address
            // h", which is 9 bytes.
            var text = Encoding.UTF8.GetBytes(request.RequestType + " " + request.Message);
            var frame = new byte[4 + text.Length];
            // The length counts only the text bytes, not the 4-byte prefix itself.
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(text.Length)).CopyTo(frame, 0);
            text.CopyTo(frame, 4);
            return stream.WriteAsync(frame, 0, frame.Length, ct);
        }
    }
}
