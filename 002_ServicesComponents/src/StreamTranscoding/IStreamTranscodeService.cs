namespace Services.Components.StreamTranscoding
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Threading;

    using Services.Components.Cameras;

    /// <summary>
    /// Turns a span of a camera recording into JPEG images.
    /// </summary>
    public interface IStreamTranscodeService
    {
        /// <summary>
        /// Gets the pictures of a recording between two times as JPEG frames.
        /// </summary>
        /// <param name="camera">The camera that holds the recording.</param>
        /// <param name="recordingId">The recording's identifier.</param>
        /// <param name="startTime">The start of the span.</param>
        /// <param name="stopTime">The end of the span; later than the start.</param>
        /// <param name="progressProducer">Receives the part of the span done, 0 to 1.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The frames in time order; a media failure throws a <see cref="TranscodeStreamException"/>.</returns>
        Task<IList<JpegFrame>> GetImagesAsync(Camera camera, string recordingId, DateTime startTime, DateTime stopTime, IProgressProducer<double> progressProducer = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
