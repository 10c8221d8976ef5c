// Stand-in for the media streaming SDK's HTTP protocol (Telvonex.MediaStreaming.Protocols.Http):
// reading a request's head from a data channel and writing a response's status line.
namespace Telvonex.MediaStreaming.Protocols.Http
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.MediaStreaming.DataStreaming;

    public enum HttpMethod
    {
        GET,
        HEAD,
        POST,
        PUT,
        DELETE,
        OPTIONS
    }

    /// <summary>
    ///     The protocol version of a message.
    /// </summary>
    public sealed class HttpVersion
    {
        public static readonly HttpVersion Version1_0 = new HttpVersion("HTTP/1.0");

        public static readonly HttpVersion Version1_1 = new HttpVersion("HTTP/1.1");

        private readonly string name;

        private HttpVersion(string name)
        {
            this.name = name;
        }

        public static HttpVersion Parse(string name)
        {
            return name == Version1_0.name ? Version1_0 : name == Version1_1.name ? Version1_1 : null;
        }

        public override string ToString()
        {
            return this.name;
        }
    }

    /// <summary>
    ///     A message broke the protocol.
    /// </summary>
    [Serializable]
    public class HttpException : Exception
    {
        public HttpException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     A request line (the headers are read past).
    /// </summary>
    public class HttpRequest
    {
        public HttpRequest(HttpMethod method, Uri uri, HttpVersion version)
        {
            this.Method = method;
            this.Uri = uri;
            this.Version = version;
        }

        public HttpMethod Method { get; private set; }

        /// <summary>Gets the request target: relative ("/path?query") or absolute.</summary>
        public Uri Uri { get; private set; }

        public HttpVersion Version { get; private set; }

        public override string ToString()
        {
            return this.Method + " " + this.Uri.OriginalString + " " + this.Version;
        }
    }

    /// <summary>
    ///     A response with no headers and no body.
    /// </summary>
    public class HttpResponse
    {
        private readonly int statusCode;
        private readonly string reasonPhrase;
        private readonly HttpVersion version;

        public HttpResponse(int statusCode, string reasonPhrase, HttpVersion version)
        {
            this.statusCode = statusCode;
            this.reasonPhrase = reasonPhrase;
            this.version = version;
        }

        public byte[] ToByteArray()
        {
            return Encoding.ASCII.GetBytes(this.version + " " + this.statusCode + " " + this.reasonPhrase + "\r\n\r\n");
        }
    }

    /// <summary>
    ///     Reads the head of a request.
    /// </summary>
    public interface IHttpRequestReader
    {
        /// <summary>
        ///     Reads up to the blank line that ends the headers, and no further. A malformed head
        ///     throws an HttpException, the end of the stream a DataStreamingException.
        /// </summary>
        Task<HttpRequest> ReadRequestExcludingBodyAsync(ReadDataAsync readDataAsync, CancellationToken ct);
    }

    public class HttpRequestReader : IHttpRequestReader
    {
        private const int MaxHeadLength = 8192;

        public async Task<HttpRequest> ReadRequestExcludingBodyAsync(ReadDataAsync readDataAsync, CancellationToken ct)
        {
            var head = new StringBuilder();
            var buffer = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await readDataAsync(buffer, 0, 1, ct).ConfigureAwait(false) == 0)
                {
                    throw new DataStreamingException("End of stream before the end of the request head.");
                }

                if (head.Length == MaxHeadLength)
                {
                    throw new HttpException("Request head longer than " + MaxHeadLength + " bytes.");
                }

                head.Append((char)buffer[0]);
            }

            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
            var requestLine = lines[0].Split(' ');
            HttpMethod method;
            Uri uri;
            var version = requestLine.Length == 3 ? HttpVersion.Parse(requestLine[2]) : null;
            if (version == null || !Enum.TryParse(requestLine[0], false, out method)
                || !Uri.TryCreate(requestLine[1], requestLine[1].StartsWith("/", StringComparison.Ordinal) ? UriKind.Relative : UriKind.Absolute, out uri))
            {
                throw new HttpException("Invalid request line: " + lines[0]);
            }

            return new HttpRequest(method, uri, version);
        }
    }
}
