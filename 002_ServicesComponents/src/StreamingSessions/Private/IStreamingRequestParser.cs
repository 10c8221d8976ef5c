namespace Services.Components.StreamingSessions.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.MediaStreaming.DataStreaming;
    using Telvonex.MediaStreaming.Protocols.Http;

    /// <summary>
    /// Reads a streaming request of the form GET /{guid}?position={ticks}.
    /// </summary>
    internal interface IStreamingRequestParser
    {
        /// <summary>
        /// Reads the request head and parses it.
        /// </summary>
        /// <param name="readDataAsync">Reads the player's data channel.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>The request; a malformed one throws a <see cref="StreamingRequestException"/>.</returns>
        Task<StreamingRequest> ParseAsync(ReadDataAsync readDataAsync, CancellationToken ct);

        /// <summary>
        /// Parses a request that has been read.
        /// </summary>
        /// <param name="httpRequest">The request.</param>
        /// <returns>The request; a malformed one throws a <see cref="StreamingRequestException"/>.</returns>
        StreamingRequest Parse(HttpRequest httpRequest);
    }
}
