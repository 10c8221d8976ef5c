namespace Services.Components.StreamTranscoding.Private
{
    using System.Collections.Generic;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Keeps each video frame, a JPEG picture after the transcoder, as a <see cref="JpegFrame"/>;
    /// other frames are not pictures and are left out.
    /// </summary>
    internal class JpegFrameReceiver : IMediaFrameReceiver
    {
        private readonly List<JpegFrame> frames = new List<JpegFrame>();

        public IList<JpegFrame> Frames
        {
            get { return this.frames; }
        }

        public void Start()
        {
            Log.Debug("Start");
        }

        public void Stop()
        {
            Log.Debug("Stop, {0} frames received", this.frames.Count);
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, "mediaFrame");

            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                this.frames.Add(new JpegFrame(mediaFrame.StartTime, mediaFrame.GetData()));
            }
        }
    }
}
