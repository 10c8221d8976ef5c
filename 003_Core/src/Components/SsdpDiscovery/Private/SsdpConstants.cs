namespace Core.Components.SsdpDiscovery.Private
{
    using System.Net;
    using System.Text;

    internal static class SsdpConstants
    {
        private static readonly IPAddress SsdpMulticastAddress = IPAddress.Parse("239.255.255.250");
        private const int DefaultPort = 1900;
        internal static readonly Encoding SsdpEncoding = Encoding.UTF8;

        /// <summary>
        /// Returns a new IPEndPoint on each call, so callers never share an instance.
        /// </summary>
        internal static IPEndPoint SsdpMulticastEndpoint()
        {
            return new IPEndPoint(SsdpMulticastAddress, DefaultPort);
        }
    }
}
