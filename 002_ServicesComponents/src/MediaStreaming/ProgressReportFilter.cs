namespace Services.Components.MediaStreaming
{
    using System;
    using System.Globalization;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Class for handling a writing filter's progress. This filter will pass the details of the progress frame by frame to
    /// a <see cref="IProgressProducer{T}"/> that is set when constructing the filter.
    /// </summary>
    public class ProgressReportFilter : IMediaFrameWriteFilter
    {
        private readonly TimeSpan progressInterval;
        private readonly IProgressProducer<TimeSpan> progress;
        private IMediaFrameWriteFilter output;
        private DateTime? firstTimestamp;
        private DateTime? latestTimestamp;
        private TimeSpan latestProgressPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressReportFilter"/> class.
        /// </summary>
        /// <param name="progressInterval">The progress Interval.</param>
        /// <param name="progress">The progress forwarder.</param>
        public ProgressReportFilter(TimeSpan progressInterval, IProgressProducer<TimeSpan> progress)
        {
            Parameter.RequiresNotNull(progress, "progress");

            this.progressInterval = progressInterval;
            this.progress = progress;
        }

        /// <summary>
        /// Gets or sets the output filter.
        /// </summary>
        public IMediaFrameWriteFilter Output
        {
            get
            {
                return this.output;
            }

            set
            {
                if (this.output != null)
                {
                    throw new InvalidOperationException("Output filter already set.");
                }

                this.output = value;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            if (this.output == null)
            {
                throw new InvalidOperationException("Missing output filter.");
            }

            Log.Debug("Start");
            this.firstTimestamp = null;
            this.latestTimestamp = null;
            this.latestProgressPosition = TimeSpan.Zero;
            this.output.Start();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // On stop, the time elapsed since the last report is flushed as a final report.
            // Example: with a 10 s interval and 25 s of content, Write reports 10 and 10, and Stop
            // reports the remaining 5. Nothing is reported if no content frame was seen.
            if (this.latestTimestamp.HasValue && this.firstTimestamp.HasValue)
            {
                var totalPosition = this.latestTimestamp.Value - this.firstTimestamp.Value;
                var position = totalPosition - this.latestProgressPosition;
                this.progress.Report(position);
            }

            Log.Debug("Stop");
            // Unlike Start, this does not check for a missing output and would fail on a null
            // output.
            this.output.Stop();
        }

        /// <summary>
        /// Writes the specified <paramref name="mediaFrame"/> to this instance's <see cref="Output"/>.
        /// </summary>
        /// <param name="mediaFrame">The media frame.</param>
        /// <exception cref="MediaException">Frame timestamp is less than that of the previous frame written by <paramref name="mediaFrame"/>.</exception>
        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, "mediaFrame");

            // Only video, audio and metadata frames advance the progress clock; other frames are
            // forwarded without affecting timestamps.
            if (IsContentFrame(mediaFrame))
            {
                // The order check must run before latestTimestamp is overwritten, since it
                // compares against the previous frame's time. Equal timestamps are allowed even
                // though the message says "less than or equal".
                this.ThrowIfDecreasingTimestamp(mediaFrame);
                this.latestTimestamp = mediaFrame.StartTime;

                // Progress is measured from the first content frame after Start, not from zero, so
                // a stream starting at any wall-clock time reports elapsed duration.
                if (this.firstTimestamp.HasValue == false)
                {
                    this.firstTimestamp = mediaFrame.StartTime;
                }

                this.CheckProgress();
            }

            this.output.Write(mediaFrame);
        }

        private static bool IsContentFrame(MediaFrame mediaFrame)
        {
            return mediaFrame.MajorFormat == MajorFormat.Video || mediaFrame.MajorFormat == MajorFormat.Audio || mediaFrame.MajorFormat == MajorFormat.Metadata;
        }

        private void ThrowIfDecreasingTimestamp(MediaFrame mediaFrame)
        {
            if (this.latestTimestamp.HasValue && mediaFrame.StartTime < this.latestTimestamp.Value)
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Frame timestamp ({0:HH:mm:ss.fffffff}) is less than or equal to previous frame timestamp: ({1:HH:mm:ss.fffffff})",
                    mediaFrame.StartTime,
                    this.latestTimestamp);

                throw new MediaException(message);
            }
        }

        /// <summary>
        /// Reports the increment since the last report, not the running total, and only once at
        /// least one interval has accumulated. Example: interval 2 s, frames at 0, 1.5, 2.1 and 3.9
        /// s give a single report of 2.1 s at the third frame. A zero or negative interval makes
        /// every content frame report.
        /// </summary>
        private void CheckProgress()
        {
            var totalPosition = this.latestTimestamp.Value - this.firstTimestamp.Value;
            if (totalPosition >= this.latestProgressPosition + this.progressInterval)
            {
                var position = totalPosition - this.latestProgressPosition;
                this.latestProgressPosition = totalPosition;

                this.progress.Report(position);
            }
        }
    }
}
