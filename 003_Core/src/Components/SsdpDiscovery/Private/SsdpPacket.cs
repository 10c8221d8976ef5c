/*
 * Models an SSDP message as a start line plus a header map, used both to build outgoing searches
 * and to hold parsed responses. The indexer and TryGetValue upper-case header names on every read
 * and write, so lookups ignore case and a repeated name keeps only its last value.
 * ConvertToBytePacket renders the HTTP-style text, and CreateSearchPacket fills in the fields of a
 * multicast M-SEARCH request.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Telvonex.Core.Contracts;

    internal class SsdpPacket
    {
        private const string HttpEndOfLine = "\r\n";
        private readonly Dictionary<string, string> ssdpHeaders = new Dictionary<string, string>();
        private const string HeaderNameAndValueSeparator = ": ";
        private const string RequestMethodMSearch = "M-SEARCH * HTTP/1.1";

        internal SsdpPacket(string packetStartLine)
        {
            Parameter.RequiresNotNull(packetStartLine, nameof(packetStartLine));
            this.PacketStartLine = packetStartLine;
        }

        /// <summary>
        /// Set only by CreateSearchPacket; parsed packets leave it null.
        /// </summary>
        internal IPEndPoint DestinationIPEndPoint { get; private set; }
        private string PacketStartLine { get; set; }

        internal string this[string headerName]
        {
            // Throws KeyNotFoundException for an absent header; TryGetValue is the lookup that
            // does not throw.
            get { return this.ssdpHeaders[headerName.ToUpperInvariant()]; }
            set { this.ssdpHeaders[headerName.ToUpperInvariant()] = value; }
        }

        internal bool TryGetValue(string headerName, out string value)
        {
            return this.ssdpHeaders.TryGetValue(headerName.ToUpperInvariant(), out value);
        }

        internal bool HasAllHeaders(IEnumerable<string> headers)
        {
            // Unlike the indexer, this does not upper-case the names passed in, so they must
            // already be upper case to match.
            return headers.All(header => this.ssdpHeaders.ContainsKey(header));
        }

        /// <summary>
        /// Output is the start line, one "NAME: value" line per header, then an empty line that
        /// ends the header block. Every line ends in CRLF, and the text is encoded as UTF-8.
        /// </summary>
        internal byte[] ConvertToBytePacket()
        {
            var stringBuilder = new StringBuilder(PacketStartLine + HttpEndOfLine);
            foreach (var key in this.ssdpHeaders.Keys)
            {
                var value = this.ssdpHeaders[key];
                stringBuilder.Append(key + HeaderNameAndValueSeparator + value + HttpEndOfLine);
            }

            stringBuilder.Append(HttpEndOfLine);

            return SsdpConstants.SsdpEncoding.GetBytes(stringBuilder.ToString());
        }

        internal static SsdpPacket CreateSearchPacket(TimeSpan maxTime, string searchTarget)
        {
            Parameter.Requires(maxTime >= TimeSpan.Zero, "maxTime cannot be less than zero.");
            var requestData = new SsdpPacket(RequestMethodMSearch)
                              {
                                  DestinationIPEndPoint = SsdpConstants.SsdpMulticastEndpoint(),
                                  [SsdpHeaders.Host] = SsdpConstants.SsdpMulticastEndpoint().ToString(),
                                  [SsdpHeaders.SearchTarget] = searchTarget,
                                  [SsdpHeaders.MandatoryExtension] = SsdpHeaders.SsdpDiscoverExtension,
                                  [SsdpHeaders.MaxResponseTime] = maxTime.TotalSeconds.ToString(CultureInfo.InvariantCulture)
                              };
            return requestData;
        }
    }
}
