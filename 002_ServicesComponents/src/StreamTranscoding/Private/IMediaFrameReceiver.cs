namespace Services.Components.StreamTranscoding.Private
{
    using System.Collections.Generic;

    using Telvonex.MediaStreaming;

    /// <summary>
    /// The end of a transcoding chain: keeps the JPEG pictures written to it.
    /// </summary>
    internal interface IMediaFrameReceiver : IMediaFrameWriteFilter
    {
        /// <summary>
        /// Gets the pictures received, in the order written.
        /// </summary>
        IList<JpegFrame> Frames { get; }
    }
}
