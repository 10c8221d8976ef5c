/*
 * Turns an SSDP location value into a device by downloading the description document from that URL
 * and passing the text and the URL to the XML parser.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;

    using Core.Net;

    internal class SsdpDeviceFactory : ISsdpDeviceFactory
    {
        private readonly IWebTaskClient webTaskClient;

        private readonly IDeviceXmlParser deviceParser;

        public SsdpDeviceFactory(IWebTaskClient webTaskClient, IDeviceXmlParser deviceParser)
        {
            this.deviceParser = deviceParser;
            this.webTaskClient = webTaskClient;
        }

        public async Task<SsdpDevice> GetSsdpDeviceAsync(string location, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(location, "location");

            try
            {
                // A location that is not an absolute URI throws UriFormatException here, which is
                // not wrapped; only a WebException from the download becomes an SsdpException.
                var url = new Uri(location);
                var xml = await this.webTaskClient.GetStringAsync(url, ct);
                return this.deviceParser.GetDevice(xml, url);
            }
            catch (WebException wex)
            {
                throw new SsdpException("Failed to download description document", wex);
            }
        }
    }
}
