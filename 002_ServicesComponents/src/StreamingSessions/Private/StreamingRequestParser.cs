/*
 * Turns an incoming HTTP request into a StreamingRequest. ParseAsync reads the request through the
 * injected reader, converts the reader's failures into StreamingRequestException and passes the
 * result to Parse. Parse accepts only GET, takes a Guid from the first path segment and, when a
 * query is present, looks for a position=<ticks> part; any other query part is only logged as a
 * warning.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming.DataStreaming;
using Telvonex.MediaStreaming.Protocols.Http;

namespace Services.Components.StreamingSessions.Private
{
    internal class StreamingRequestParser : IStreamingRequestParser
    {
        private const string PositionMarker = "position=";
        private readonly IHttpRequestReader httpRequestReader;

        public StreamingRequestParser(IHttpRequestReader httpRequestReader)
        {
            this.httpRequestReader = httpRequestReader;
        }

        public async Task<StreamingRequest> ParseAsync(ReadDataAsync readDataAsync, CancellationToken ct)
        {
            HttpRequest httpRequest;
            try
            {
                httpRequest = await httpRequestReader.ReadRequestExcludingBodyAsync(readDataAsync, ct);
            }
            catch (HttpException httpException)
            {
                // Reader errors are rethrown as StreamingRequestException with the original as
                // InnerException, so callers handle a single exception type.
                throw new StreamingRequestException("Incorrect HTTP request.", httpException);
            }
            catch (DataStreamingException dataStreamingException)
            {
                // A DataStreamingException is reported as the source stream ending before a whole
                // request arrived.
                throw new StreamingRequestException("End of source stream reached.", dataStreamingException);
            }

            return Parse(httpRequest);
        }

        public StreamingRequest Parse(HttpRequest httpRequest)
        {
            Parameter.RequiresNotNull(httpRequest, "parameter");

            ThrowIfInvalidHttpMethod(httpRequest);

            Log.Debug("Streaming requested using URI {0}", httpRequest.Uri);
            // Relative URIs such as /{guid}?position=10 are resolved against a fixed base because
            // Uri.Segments and Uri.Query throw on relative Uri instances.
            var absoluteUri = httpRequest.Uri.IsAbsoluteUri ? httpRequest.Uri : new Uri(new Uri("http://localhost"), httpRequest.Uri);

            // Segments[0] is "/", so index 1 is the first path segment. With "/{guid}/x" that
            // segment keeps its trailing slash and fails to parse as a Guid. A bare "/" gives
            // an empty identifier, which is rejected below as StreamingRequestException.
            var identifierText = absoluteUri.Segments.Length > 1 ? absoluteUri.Segments[1] : string.Empty;
            Guid identifier;
            if (!Guid.TryParse(identifierText, out identifier))
                throw new StreamingRequestException("Incorrect identifier: " + identifierText);

            // Query is empty when the URI has no '?'; otherwise it starts with '?', which
            // ParseWithQuery strips.
            if (absoluteUri.Query.Length == 0)
                return new StreamingRequest(identifier);

            return ParseWithQuery(absoluteUri, identifier);
        }

        private static void ThrowIfInvalidHttpMethod(HttpRequest httpRequest)
        {
            if (httpRequest.Method != HttpMethod.GET)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Invalid HTTP method in request: {0}", httpRequest);
                throw new StreamingRequestException(message);
            }
        }

        private static StreamingRequest ParseWithQuery(Uri absoluteUri, Guid identifier)
        {
            var query = absoluteUri.Query.Substring(1);

            var queryParts = query.Split('&');
            // Ordinal prefix match, so case matters: Position=5 is not recognized. The query is
            // deferred and is evaluated again by Any, First and Except.
            var positionParts = queryParts.Where(part => part.IndexOf(PositionMarker, StringComparison.Ordinal) == 0);
            TimeSpan? position = null;
            if (positionParts.Any())
                position = GetPosition(positionParts.First());

            // Runs after GetPosition, so a request with an invalid position throws without logging
            // its other parts.
            WarnAboutUnrecognizedQueryParts(queryParts, positionParts);

            return new StreamingRequest(identifier, position);
        }

        private static TimeSpan GetPosition(string positionPart)
        {
            var positionText = positionPart.Substring(PositionMarker.Length);
            long positionTicks;
            // The value is raw 100-nanosecond ticks, so position=10000000 is one second.
            // long.TryParse accepts a leading sign, so a negative position passes, while an empty
            // value after position= fails and throws below.
            if (long.TryParse(positionText, out positionTicks))
                return TimeSpan.FromTicks(positionTicks);

            var message = string.Format(CultureInfo.InvariantCulture, "Invalid position: {0}", positionText);
            throw new StreamingRequestException(message);
        }

        private static void WarnAboutUnrecognizedQueryParts(string[] queryParts, System.Collections.Generic.IEnumerable<string> positionParts)
        {
            // Except works as a set: repeated unrecognized parts are warned once, and any part
            // equal to a position part is skipped.
            var unrecognizedParts = queryParts.Except(positionParts);
            foreach (var queryPart in unrecognizedParts)
                Log.Warn("Unrecognized query part: {0}", queryPart);
        }
    }
}
