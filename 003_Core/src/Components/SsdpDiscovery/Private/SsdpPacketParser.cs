/*
 * Turns received UDP payloads into SsdpPacket objects, accepting only search responses and NOTIFY
 * announcements. The public method decodes the bytes as UTF-8 and hands the text to a two-stage
 * ParsePacket. The inner overload checks the start line and splits every later line into a header.
 * The outer one discards packets that lack a required header. Every rejection comes back as null
 * rather than as an exception.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Telvonex.Core.Contracts;

    internal class SsdpPacketParser : ISsdpPacketParser
    {
        private const string OKSearchResponse = "HTTP/1.1 200 OK";
        private const string NotifyMessage = "NOTIFY * HTTP/1.1";
        private static readonly Regex HeaderValueRegex = new Regex("(.*?):(.*)", RegexOptions.Compiled);
        private static readonly char[] LineEndings = new[] { '\r', '\n' };

        public SsdpPacket ParseSearchResponsePacket(byte[] udpPacket)
        {
            Parameter.RequiresNotNull(udpPacket, nameof(udpPacket));
            var rawPacket = SsdpConstants.SsdpEncoding.GetString(udpPacket);
            return ParsePacket(rawPacket,
                               new[] { OKSearchResponse, NotifyMessage },
                               SsdpHeaders.RequiredResponsePacketHeader);
        }

        private static SsdpPacket ParsePacket(string rawPacket,
                                              IEnumerable<string> acceptedPacketStartLines,
                                              IEnumerable<string> requiredHeaders)
        {
            var packet = ParsePacket(rawPacket, acceptedPacketStartLines);
            return ((packet != null) && packet.HasAllHeaders(requiredHeaders)) ? packet : null;
        }

        private static SsdpPacket ParsePacket(string rawPacket, IEnumerable<string> acceptedStartLines)
        {
            // Splitting on both CR and LF with empty entries removed absorbs CRLF pairs and the
            // blank line that ends the headers.
            var lines = rawPacket.Split(LineEndings, StringSplitOptions.RemoveEmptyEntries);
            // A start line with no header lines after it is rejected. The start line itself is
            // matched ignoring case.
            if (lines.Length < 2 || !acceptedStartLines.Contains(s => string.Compare(s, lines[0], StringComparison.OrdinalIgnoreCase) == 0))
            {
                return null;
            }

            var packet = new SsdpPacket(lines[0]);
            for (int i = 1; i < lines.Length; i++)
            {
                var match = HeaderValueRegex.Match(lines[i]);
                // A single line without a colon rejects the whole packet.
                if (!match.Success)
                {
                    return null;
                }

                var name = match.Groups[1].Value.Trim();
                var value = match.Groups[2].Value.Trim();
                packet[name] = value;
            }

            return packet;
        }
    }
}
