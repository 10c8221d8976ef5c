/*
 * Result of one UDP receive: the datagram bytes and the endpoint that sent them, both required to
 * be non-null at construction. GetData hands back the stored array itself, not a copy.
 */
namespace Core.Net
{
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using Telvonex.Core.Contracts;

    public class UdpResponse
    {
        private readonly byte[] data;

        public UdpResponse(byte[] data, IPEndPoint sender)
        {
            Parameter.RequiresNotNull(data, "data");
            Parameter.RequiresNotNull(sender, "sender");

            this.data = data;
            Sender = sender;
        }

        public IPEndPoint Sender { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "The data is read every time, so this should not be a property.")]
        public byte[] GetData()
        {
            return data;
        }
    }
}
