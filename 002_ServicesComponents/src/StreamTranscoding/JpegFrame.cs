namespace Services.Components.StreamTranscoding
{
    using System;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// One picture of a stream as a JPEG image, with the time it was taken.
    /// </summary>
    public class JpegFrame
    {
        public JpegFrame(DateTime timestamp, byte[] data)
        {
            Parameter.RequiresNotNull(data, "data");

            this.Timestamp = timestamp;
            this.Data = data;
        }

        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Gets the bytes of the JPEG image.
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
