/*
 * Throttles a stream of media frames to a set frame rate before passing them on to one downstream
 * write filter. The constructor hands the desired rate to the injected limiter. The downstream
 * filter must be assigned through Output before Start or Stop is called. Each written video frame
 * is checked against the limiter and either dropped or forwarded, and other frame formats go
 * straight through.
 */
namespace Services.Components.MediaStreaming.Private
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Class for handling a writing filter to a max frame rate.
    /// </summary>
    internal class LimitFrameRateFilter : ILimitFrameRateFilter
    {
        private readonly IMediaFrameRateLimiter mediaFrameRateLimiter;

        private IMediaFrameWriteFilter output;

        public LimitFrameRateFilter(IMediaFrameRateLimiter mediaFrameRateLimiter, double desiredFrameRate)
        {
            Parameter.RequiresNotNull(mediaFrameRateLimiter, "mediaFrameRateLimiter");
            Parameter.Requires(desiredFrameRate > 0.0, "Desired frame rate must be greater than 0");

            this.mediaFrameRateLimiter = mediaFrameRateLimiter;
            // The limit is set only here, so a filter instance keeps one rate for its whole life.
            this.mediaFrameRateLimiter.Limit = desiredFrameRate;
        }


        public IMediaFrameWriteFilter Output
        {
            get
            {
                return this.output;
            }

            set
            {
                // Output can be assigned only once; assigning a second time throws.
                if (this.output != null)
                {
                    throw new global::System.InvalidOperationException("Output filter already set");
                }

                this.output = value;
            }
        }

        public void Start()
        {
            if (this.output == null)
            {
                throw new global::System.InvalidOperationException("Missing output filter.");
            }

            Log.Debug("Start");
            // The limiter is reset before the downstream filter starts, so a restarted stream does
            // not carry over rate state from an earlier run.
            this.mediaFrameRateLimiter.Reset();
            this.output.Start();
        }

        public void Stop()
        {
            if (this.output == null)
            {
                throw new global::System.InvalidOperationException("Output not set");
            }

            Log.Debug("Stop");
            this.output.Stop();
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, "mediaFrame");

            // Only video frames are tested by the limiter; audio and all other formats fall
            // through to the write below.
            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                if (this.mediaFrameRateLimiter.ShouldInclude(mediaFrame.StartTime, mediaFrame.IsSyncPoint) == false)
                {
                    // The dropped frame is still reported to the limiter with its time and
                    // sync-point flag before returning, and it never reaches the output.
                    this.mediaFrameRateLimiter.Exclude(mediaFrame.StartTime, mediaFrame.IsSyncPoint);
                    return;
                }

                this.mediaFrameRateLimiter.Include(mediaFrame.StartTime, mediaFrame.IsSyncPoint);
            }

            this.output.Write(mediaFrame);
        }
    }
}
