using System;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace Services.Components.MediaStreaming.Private
{
    /// <summary>
    /// Filter that discards all incoming frames of type Audio.
    /// </summary>
    internal class AudioDiscarder : IMediaFrameWriteFilter
    {
        #region Private fields

        private readonly ILog log = Log.Create();
        
        private IMediaFrameWriteFilter output;
        
        #endregion

        #region IMediaListenerSink Members

        /// <summary>
        /// Output filter
        /// </summary>
        /// <pre type="">output != null</pre>
        /// <pre type="">input != null</pre>
        /// <exception cref="System.InvalidOperationException">Output already set.</exception>
        /// <value>Output filter.</value>
        public IMediaFrameWriteFilter Output
        {
            get
            {
                return output;
            }
            set
            {
                // Output can be assigned only once; a second assignment throws even with the same
                // filter. Start, Stop and Write all assume it has been set.
                if (output != null)
                {
                    throw new InvalidOperationException("Output filter already set.");
                }

                output = value;
            }
        }

        #endregion

        /// <summary>
        /// Starts the event listener.
        /// </summary>
        public void Start()
        {
            log.Debug("Start");
            output.Start();
        }

        /// <summary>
        /// Stops the event listener.
        /// </summary>
        public void Stop()
        {
            log.Debug("Stop");
            output.Stop();
        }

        /// <summary>
        /// Processes media frame
        /// </summary>
        /// <param name="mediaFrame"><see cref="MediaFrame"/>.</param>
        public void Write(MediaFrame mediaFrame)
        {
            log.Trace(mediaFrame);

            switch (mediaFrame.MajorFormat)
            {
                case MajorFormat.MediaType:
                    // A media-type frame describes every stream; it is rewritten to hold only the
                    // video media type so downstream filters do not expect audio that will never
                    // arrive.
                    var mediaArray = TelvonexMediaTypeArray.Parse(mediaFrame.GetData());
                    output.Write(new MediaTypeFrame(new TelvonexMediaTypeArray(mediaArray.VideoMediaType)));
                    break;
                case MajorFormat.Audio:
                    // Audio frames are dropped here and never forwarded.
                    break;
                default:                    
                    output.Write(mediaFrame);
                    break;
            }
        }
    }
}
