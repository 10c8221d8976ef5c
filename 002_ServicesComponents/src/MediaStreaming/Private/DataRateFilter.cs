/*
 * Passes media frames through to a downstream filter. For video frames it first records the frame
 * size in a data-rate calculator and reports the new rate through an optional callback. Output
 * must be assigned once before Start. Start resets the calculator so each run measures afresh.
 */
namespace Services.Components.MediaStreaming.Private
{
    using System;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    using Services.Components.StreamingSessions;

    internal class DataRateFilter : IDataRateFilter
    {
        private readonly IDataRateCalculator dataRateCalculator;

        private readonly Action<DataRate> updateDataRateAction;

        /// <summary>
        /// Set-once downstream filter. Start, Stop and Write all forward to it.
        /// </summary>
        private IMediaFrameWriteFilter output;

        public DataRateFilter(IDataRateCalculator dataRateCalculator, Action<DataRate> updateDataRateAction)
        {
            Parameter.RequiresNotNull(dataRateCalculator);

            this.dataRateCalculator = dataRateCalculator;
            this.updateDataRateAction = updateDataRateAction;
        }

        public IMediaFrameWriteFilter Output
        {
            get
            {
                return this.output;
            }

            // A second assignment throws, even with the same value. Assigning null while unset
            // leaves it unset.
            set
            {
                if (this.output != null)
                {
                    throw new InvalidOperationException("Output filter already set");
                }

                this.output = value;
            }
        }

        public void Start()
        {
            if (this.output == null)
            {
                throw new InvalidOperationException("Missing output filter.");
            }

            Log.Debug("Start");

            // The calculator is reset before the downstream filter starts, so samples from an
            // earlier run do not blend into the new rate.
            this.dataRateCalculator.Reset();

            this.output.Start();
        }

        public void Stop()
        {
            if (this.output == null)
            {
                throw new InvalidOperationException("Output not set");
            }

            Log.Debug("Stop");

            this.output.Stop();
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame);

            // Only video frames count toward the rate. Other frames are forwarded unmeasured.
            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                this.dataRateCalculator.Append(mediaFrame.StartTime, mediaFrame.GetData().Length);
                // The callback is optional. With null, the rate is still calculated but not
                // reported.
                this.updateDataRateAction?.Invoke(new DataRate(this.dataRateCalculator.CurrentDataRate));
            }

            // Write does not check Output, so it must be assigned before any frame is written.
            this.output.Write(mediaFrame);
        }
    }
}
