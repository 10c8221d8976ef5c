/*
 * Estimates frame rate from frame timestamps by smoothing the interval between consecutive samples
 * and inverting it. Up to the tenth frame it keeps a running arithmetic mean; after that it
 * switches to an exponential moving average with the configured factor. Append commits a sample.
 * EvaluateAppend computes the rate a sample would give without changing any state, which lets a
 * caller test a frame before deciding to keep it.
 */
namespace Services.Components.MediaStreaming.Private
{
    using System;

    using Telvonex.Core.Contracts;

    internal class FrameRateCalculator
    {
        private readonly double smoothingFactor;

        /// <summary>
        /// Smoothed interval in seconds. It stays 0 until the second sample arrives.
        /// </summary>
        private double currentSecondsPerSample;

        /// <summary>
        /// DateTime.MinValue marks that no sample has been taken since Reset.
        /// </summary>
        private DateTime latestSampleTime;

        /// <summary>
        /// Number of samples since Reset, counting the first one. It decides between mean and
        /// exponential smoothing.
        /// </summary>
        private int frameCounter;

        public FrameRateCalculator(double smoothingFactor)
        {
            Parameter.Requires(0.0 <= smoothingFactor);
            Parameter.Requires(smoothingFactor <= 1.0);

            this.smoothingFactor = smoothingFactor;

            this.Reset();
        }

        public double CurrentFrameRate
        {
            get
            {
                // With fewer than two samples there is no interval, so zero is returned instead of
                // an infinite rate.
                if (this.currentSecondsPerSample == 0.0)
                {
                    return 0.0;
                }

                return 1.0 / this.currentSecondsPerSample;
            }
        }

        public void Append(DateTime timestamp)
        {
            // The first sample only records its time, because there is no interval yet.
            if (this.latestSampleTime == DateTime.MinValue)
            {
                this.frameCounter = 1;
            }
            else
            {
                this.frameCounter++;
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                this.currentSecondsPerSample = this.CalculateCurrentSecondsPerSample(
                    secondsSinceLastSample, 
                    this.frameCounter);
            }

            this.latestSampleTime = timestamp;
        }

        public double EvaluateAppend(DateTime timestamp)
        {
            double evaluatedFrameRate;
            if (this.latestSampleTime == DateTime.MinValue)
            {
                // Ok, this is the first frame. Special case!
                // Cannot calculate frame rate with only one sample so return zero as
                // frame rate
                evaluatedFrameRate = 0.0;
            }
            else
            {
                var secondsSinceLastSample = this.GetSecondsSinceLastSample(timestamp);
                var evaluatedCurrentSecondsPerSample = this.CalculateCurrentSecondsPerSample(
                    secondsSinceLastSample, 
                    this.frameCounter + 1);
                // Identical timestamps give a zero interval at frame 2 and an infinite rate.
                // MediaFrameRateLimiter rejects non-increasing timestamps before it calls this.
                evaluatedFrameRate = 1.0 / evaluatedCurrentSecondsPerSample;
            }

            return evaluatedFrameRate;
        }

        public void Reset()
        {
            this.currentSecondsPerSample = 0.0;
            this.latestSampleTime = DateTime.MinValue;
            this.frameCounter = 0;
        }

        private double CalculateCurrentSecondsPerSample(double secondsSinceLastSample, int frameNumber)
        {
            Parameter.Requires(frameNumber > 1);

            if (frameNumber <= 10)
            {
                // Make sure to apply an arithmetic mean at the start. Only apply
                // exponential filter when we have more than 10 frames.
                var smoothingFactorUsedAtLowFrameNumber = 1.0 / (frameNumber - 1);
                return (smoothingFactorUsedAtLowFrameNumber * secondsSinceLastSample)
                       + ((1.0 - smoothingFactorUsedAtLowFrameNumber) * this.currentSecondsPerSample);
            }

            // Example with factor 0.03: a current interval of 0.04 and a new interval of 0.1 give
            // 0.03*0.1 + 0.97*0.04 = 0.0418 seconds, about 23.9 fps.
            return (this.smoothingFactor * secondsSinceLastSample)
                   + ((1.0 - this.smoothingFactor) * this.currentSecondsPerSample);
        }

        private double GetSecondsSinceLastSample(DateTime sampleTime)
        {
            return (sampleTime - this.latestSampleTime).TotalSeconds;
        }
    }
}
