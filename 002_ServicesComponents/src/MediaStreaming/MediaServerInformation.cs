/*
 * Immutable holder for how to reach one media server: host address, HTTP port, network credentials
 * and which video source to use. The constructor checks each argument with Parameter contracts
 * before storing it, and the read-only properties return the stored values unchanged.
 */
using System.Net;
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Vapix;

namespace Services.Components.MediaStreaming
{
    public class MediaServerInformation
    {
        private readonly string address;
        private readonly int httpPort;
        private readonly NetworkCredential credentials;
        private readonly int videoSourceIndex;

        public MediaServerInformation(string address, int httpPort, NetworkCredential credentials, int videoSourceIndex)
        {
            Parameter.RequiresNotNull(address, "address");
            // 0xffff is 65535, the highest TCP port number, and zero is also accepted.
            Parameter.Requires(httpPort >= 0 && httpPort <= 0xffff, "Invalid HTTP port: {0}.", httpPort);
            Parameter.RequiresNotNull(credentials, "credentials");
            // Zero is a valid index, so the first video source is 0.
            Parameter.Requires(videoSourceIndex >= 0, "Invalid video source index: {0}", videoSourceIndex);

            this.address = address;
            this.httpPort = httpPort;
            this.credentials = credentials;
            this.videoSourceIndex = videoSourceIndex;                
        }

        public string Address
        {
            get { return address; }
        }

        public int HttpPort
        {
            get { return httpPort; }
        }

        public NetworkCredential Credentials
        {
            get { return credentials; }
        }

        public int VideoSourceIndex
        {
            get { return videoSourceIndex; }
        }
    }
}
