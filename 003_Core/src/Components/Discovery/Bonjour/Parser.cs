/*
 * Reads a raw Bonjour (multicast DNS) reply into a BonjourDevice. Parse first checks fixed header
 * bytes and walks past the first name to find a start offset, returning null when the packet lacks
 * the expected shape. From that offset three independent scans pull out the IPv4 addresses, the
 * port and the twelve characters after "macaddress=", and each scan throws FormatException when it
 * finds nothing. The one port found is shared by both endpoints built from the addresses.
 */
namespace Core.Components.Discovery.Bonjour
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Text;

    internal class Parser : IParser
    {
        private const string MACAddress = "macaddress=";

        public BonjourDevice Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data", "The data to parse can not be null.");
            }

            // The header checks below read bytes 0 to 7, so shorter input is rejected as malformed
            // rather than skipped.
            if (data.Length < 8)
            {
                throw new FormatException("Data does not contain enough information to be parsed.");
            }

            if (data[2] != 132 || data[3] != 0)
            {
                return null;
            }

            // Big-endian 16-bit count from bytes 4 and 5; bytes 0x00, 0x01 give 1.
            var answerCount = (data[4] << 8) + data[5];

            // Packets with more than one answer are not handled and are skipped.
            if (answerCount > 1)
            {
                return null;
            }

            if (data[6] != 0 && data[7] != 1)
            {
                return null;
            }

            // The scan for the end of the first name starts here and stops at the first zero byte
            // or at the end of the data.
            var offset = 11;

            if (answerCount == 1)
            {
                while (offset < data.Length && data[offset] != 0)
                {
                    offset++;
                }
                // Steps past the zero terminator. If the scan ran off the end, EnsureAvailable
                // below throws.
                offset++;

                EnsureAvailable(data, offset, 2);
                if (data[offset] != 0 || data[offset + 1] != 0x0C)
                {
                    return null;
                }

                // Skips the two checked bytes plus the two bytes that follow them.
                offset += 4;

                EnsureAvailable(data, offset, 2);
                if (data[offset] != 0xC0 && data[offset + 1] != 0xC0)
                {
                    return null;
                }

                offset += 2;

                EnsureAvailable(data, offset, 1);
                if (data[offset] != 0x00 && data[offset] != 0x0C)
                {
                    return null;
                }
            }
            else
            {
                while (offset < data.Length && data[offset] != 0)
                {
                    offset++;
                }
                offset++;

                EnsureAvailable(data, offset, 2);
                if (data[offset] != 0 || data[offset + 1] != 0x0C)
                {
                    return null;
                }
            }

            // All three scans start from the same offset and search independently, so their order
            // does not matter.
            AddressPair addressPair = ParseAddressesInPacket(data, offset);
            int port = ParsePortInPacket(data, offset);
            string serialNumber = ParseSerialNumberInPacket(data, offset);

            IPEndPoint address = null;
            // Either endpoint may be null, but not both, because ParseAddressesInPacket throws
            // when it finds neither address.
            if (addressPair.IpAddress != null)
            {
                address = new IPEndPoint(IPAddress.Parse(addressPair.IpAddress), port);
            }

            IPEndPoint linkLocal = null;
            if (addressPair.AutoIpAddress != null)
            {
                linkLocal = new IPEndPoint(IPAddress.Parse(addressPair.AutoIpAddress), port);
            }

            return new BonjourDevice(address, serialNumber, linkLocal);
        }

        private static void EnsureAvailable(byte[] data, int offset, int count)
        {
            // An offset plus count past the end means the name scan consumed the packet, so the
            // bytes to check are missing.
            if (offset < 0 || offset + count > data.Length)
            {
                throw new FormatException("Data does not contain enough information to be parsed.");
            }
        }

        private static AddressPair ParseAddressesInPacket(byte[] packet, int startOffset)
        {
            string ipAddress = null;
            string linkLocal = null;

            // Starting at no less than 10 keeps packet[i - 10] in range, and i + 3 < Length keeps
            // all four address bytes readable.
            for (var i = Math.Max(startOffset, 10); i + 3 < packet.Length; i++)
            {
                // A zero followed by a 4 just before i marks a four-byte payload, which is the
                // IPv4 address read below.
                if (packet[i - 2] == 0 && packet[i - 1] == 4)
                {
                    // Flush bit
                    if (packet[i - 8] == 0x00 || packet[i - 8] == 0x80)
                    {
                        // Class (0x01)
                        if (packet[i - 7] == 0x01 && packet[i - 10] == 0 && packet[i - 9] == 0x01)
                        {
                            var address = packet[i].ToString(CultureInfo.InvariantCulture) + "." + packet[i + 1].ToString(CultureInfo.InvariantCulture) + "." + packet[i + 2].ToString(CultureInfo.InvariantCulture) + "." + packet[i + 3].ToString(CultureInfo.InvariantCulture);
                            if (address.StartsWith("169.254", StringComparison.Ordinal))
                            {
                                linkLocal = address;
                            }
                            else
                            {
                                ipAddress = address;
                            }
                            // Together with the loop's i++, this moves past the four address
                            // bytes.
                            i += 3;
                        }
                    }
                }
            }

            if (ipAddress == null && linkLocal == null)
            {
                throw new FormatException("Failed to find any address in the bonjour packet.");
            }

            return new AddressPair { AutoIpAddress = linkLocal, IpAddress = ipAddress };
        }

        private static int ParsePortInPacket(byte[] packet, int startOffset)
        {
            // Starting at no less than 14 keeps packet[i - 14] in range, and stopping before the
            // last byte leaves room for packet[i + 1]. The four bytes just before the port must
            // all be zero.
            for (var i = Math.Max(startOffset, 14); i < packet.Length - 1; i++)
            {
                if (packet[i - 2] == 0 && packet[i - 1] == 0 && packet[i - 4] == 0 && packet[i - 3] == 0)
                {
                    // Flush bit
                    if (packet[i - 12] == 0x00 || packet[i - 12] == 0x80)
                    {
                        // Class (0x01)
                        if (packet[i - 11] == 0x01 && packet[i - 14] == 0 && packet[i - 13] == 0x21)
                        {
                            // Big-endian port; bytes 0x1F and 0x90 give 8080. The first match is
                            // returned.
                            var port = packet[i] << 8;
                            port += packet[i + 1];
                            return port;
                        }
                    }
                }
            }

            throw new FormatException("Failed to find any port number in the bonjour packet.");
        }

        private static string ParseSerialNumberInPacket(byte[] packet, int startOffset)
        {
            // Decodes everything from the start offset as ASCII, so the key can be found by a
            // plain text search.
            string packetString = Encoding.ASCII.GetString(packet, startOffset, packet.Length - startOffset);
            int macIndex = packetString.IndexOf(MACAddress, StringComparison.Ordinal);

            if (macIndex != -1)
            {
                // Needs twelve characters after the key; a shorter tail counts as a malformed
                // serial.
                if (macIndex + MACAddress.Length + 12 > packetString.Length)
                {
                    throw new FormatException("Invalid serial number in the bonjour packet");
                }
                // The value is uppercased, so "abcdef012345" becomes "ABCDEF012345", which matches
                // the form DeviceSerialNumber compares on.
                return packetString.Substring(macIndex + MACAddress.Length, 12).ToUpperInvariant();
            }

            throw new FormatException("Failed to find a serial number in the bonjour packet");
        }

        /// <summary>
        /// The link-local (169.254) address and the other address found in one packet; either may
        /// be null.
        /// </summary>
        private class AddressPair
        {
            public string IpAddress { get; set; }

            public string AutoIpAddress { get; set; }
        }
    }
}
