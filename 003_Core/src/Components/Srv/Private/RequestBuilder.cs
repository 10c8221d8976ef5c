namespace Core.Components.Srv.Private
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Builds a request for a SRV record
    /// </summary>
    internal class RequestBuilder : IRequestBuilder
    {
        #region Constants and Fields

        /// <summary>
        /// Random transaction id
        /// </summary>
        private readonly ushort id = CreateTransactionId();

        /// <summary>
        /// The SRV service
        /// </summary>
        private const string Service = "_telvonex-video";

        /// <summary>
        /// The SRV protocol suffix
        /// </summary>
        private const string Protocol = "._tcp.";

        /// <summary>
        /// Constant value for flags
        /// </summary>
        private const ushort Flags = 0x0100;

        /// <summary>
        /// Constant value for questions
        /// </summary>
        private const ushort Qdcount = 1;

        /// <summary>
        /// Constant value for answers
        /// </summary>
        private const ushort Ancount = 0;

        /// <summary>
        /// Constant value for name service
        /// </summary>
        private const ushort Nscount = 0;

        /// <summary>
        /// Constant value for additional records
        /// </summary>
        private const ushort Arcount = 0;

        /// <summary>
        /// Constant value for question type
        /// </summary>
        private const ushort QType = 0x21;

        /// <summary>
        /// Constant value for question class
        /// </summary>
        private const ushort QClass = 0x1;
        #endregion

        #region IRequestBuilder Members

        /// <summary>
        /// Builds an SRV request for a domain
        /// </summary>
        /// <param name="hostName">The domain for the SRV record</param>
        /// <returns>An SRV request for the domain</returns>
        public Request GetSrvRequest(string hostName)
        {
            Parameter.RequiresNotNullOrWhiteSpace(hostName, "hostName");
            Log.Info("Creating SRV request for: {0}", hostName);
            return new Request(
                this.CreateHeader(),
                CreateQuestion(hostName));
        }

        /// <summary>
        /// Creates the request header
        /// </summary>
        /// <returns>Header as bytes</returns>
        private IEnumerable<byte> CreateHeader()
        {
            var list = new List<byte>();
            // The field order and the 2 bytes per field give the fixed 12-byte DNS header: id,
            // flags, then the four section counts.
            list.AddRange(GetBytes(this.id));
            // 0x0100 sets only the recursion-desired bit of a standard query.
            list.AddRange(GetBytes(Flags));
            list.AddRange(GetBytes(Qdcount));
            list.AddRange(GetBytes(Ancount));
            list.AddRange(GetBytes(Nscount));
            list.AddRange(GetBytes(Arcount));
            return list.ToArray();
        }

        /// <summary>
        /// Creates questions for a host name
        /// </summary>
        /// <param name="hostName">Host name to ask for</param>
        /// <returns>A collection of bytes representing the host name</returns>
        private static IEnumerable<byte> CreateQuestion(string hostName)
        {
            var list = new List<byte>();
            // The query name is "_telvonex-video._tcp." followed by the host name, for example
            // "_telvonex-video._tcp.example.com".
            hostName = Service + Protocol + hostName;
            list.AddRange(GetBytes(hostName));
            // Type 0x21 (33) is SRV and class 1 is IN, both in network byte order.
            list.AddRange(GetBytes(QType));
            list.AddRange(GetBytes(QClass));
            return list.ToArray();
        }

        /// <summary>
        /// Gets the bytes for a value
        /// </summary>
        /// <param name="value">Value to convert to bytes</param>
        /// <returns>Value represented as an enumerable collection of bytes</returns>
        private static IEnumerable<byte> GetBytes(ushort value)
        {
            // Converted to network order before BitConverter, so the bytes come out big-endian on
            // little-endian hosts.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)value));
        }

        /// <summary>
        /// Gets the bytes for a string
        /// </summary>
        /// <param name="src">The string</param>
        /// <returns>The string represented as an enumerable collection of bytes</returns>
        private static IEnumerable<byte> GetBytes(string src)
        {
            // A trailing dot is added so every label, including the last one, is closed by a dot
            // that becomes a length byte.
            if (!src.EndsWith(".", StringComparison.OrdinalIgnoreCase))
            {
                src += ".";
            }

            if (src == ".")
            {
                return new byte[1];
            }

            var sep = new StringBuilder();
            int nSrcLength = src.Length;
            // A placeholder for the first label's length byte; each dot later writes its label's
            // length back into the slot before that label.
            sep.Append('\0');
            int i = 0;
            int l = 0;
            while (i < nSrcLength)
            {
                sep.Append(src[i]);
                if (src[i] == '.')
                {
                    // i - l is the index of the slot before the current label. Example: "ab.c."
                    // becomes 2,'a','b',1,'c',0.
                    sep[i - l] = (char)(l & 0xff);
                    l = -1;
                }

                i++;
                l++;
            }

            // The last dot becomes the zero root terminator. Labels longer than 255 are truncated
            // by the & 0xff mask, and non-ASCII characters become '?'.
            sep[sep.Length - 1] = '\0';
            return Encoding.ASCII.GetBytes(sep.ToString());
        }

        /// <summary>
        /// Creates an unpredictable transaction id
        /// </summary>
        /// <returns>Transaction id</returns>
        private static ushort CreateTransactionId()
        {
            // The id is drawn from a cryptographic generator so replies are harder to guess; it is
            // made once per builder and reused for every request.
            var bytes = new byte[2];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return BitConverter.ToUInt16(bytes, 0);
        }
        #endregion
    }
}
