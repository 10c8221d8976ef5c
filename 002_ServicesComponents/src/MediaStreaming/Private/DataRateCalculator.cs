using System;
using Telvonex.Core.Contracts;

namespace Services.Components.MediaStreaming.Private
{
    /// <summary>
    /// The DataRateCalculator is a an exponential smoothing filter.
    /// For the first events this acts like simple averaging.
    /// The user provided smoothing factor is used after a number of events.
    /// </summary>
    internal class DataRateCalculator : IDataRateCalculator
    {
        private const double DefaultInitialSmoothingFactor = 0.3;
        private const double DefaultLowestSmoothingFactor = 0.01;
        private const double SmoothingFactorDecreaseStep = 0.01;

        private readonly double initialSmoothingFactor;
        private readonly double lowestSmoothingFactor;

        private double smoothingFactor;
        private double currentSecondsPerSample;
        private double currentBytesPerSample;

        private DateTime latestSampleTime;

        public DataRateCalculator() : this(DefaultInitialSmoothingFactor, DefaultLowestSmoothingFactor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataRateCalculator" /> class.
        /// </summary>
        /// <param name="initialSmoothingFactor">The initial smoothing factor.</param>
        /// <param name="lowestSmoothingFactor">The lowest smoothing factor.</param>
        public DataRateCalculator(double initialSmoothingFactor, double lowestSmoothingFactor)
        {
            // Both factors must lie in [0, 1] for the weighted averages to stay between the old
            // and new values.
            Parameter.Requires(0.0 <= initialSmoothingFactor);
            Parameter.Requires(0.0 <= lowestSmoothingFactor);
            Parameter.Requires(initialSmoothingFactor <= 1.0);
            Parameter.Requires(lowestSmoothingFactor <= 1.0);

            this.initialSmoothingFactor = initialSmoothingFactor;
            this.lowestSmoothingFactor = lowestSmoothingFactor;

            Reset();
        }

        /// <summary>
        /// Gets the current data rate in number of bytes per second.
        /// </summary>
        public double CurrentDataRate
        {
            get
            {
                // Before two samples have arrived the interval estimate is zero, so the rate
                // reports 0 instead of dividing by zero.
                if (currentSecondsPerSample != 0)
                {
                    return currentBytesPerSample / currentSecondsPerSample;
                }

                return 0;
            }
        }

        /// <summary>
        /// Adds a new event to the data rate calculations.
        /// </summary>
        /// <param name="timestamp">The timestamp for the event.</param>
        /// <param name="sizeInBytes">Size of the data of the event in bytes.</param>
        public void Append(DateTime timestamp, int sizeInBytes)
        {
            // The first sample only records its timestamp: no interval exists yet, so its size is
            // not counted. A timestamp equal to default(DateTime) is indistinguishable from no
            // sample and restarts this step.
            if (latestSampleTime == default(DateTime))
            {
                currentBytesPerSample = 0;
            }
            else if (currentSecondsPerSample == 0)
            {
                // The second sample seeds the interval directly with the measured gap instead of
                // blending it with zero, which would bias the estimate low.
                currentSecondsPerSample = GetSecondsSinceLastSample(timestamp);
                currentBytesPerSample = CalculateCurrentDataPerSample(sizeInBytes);
            }
            else
            {
                var secondsSinceLastSample = GetSecondsSinceLastSample(timestamp);
                currentSecondsPerSample = CalculateCurrentSecondsPerSample(secondsSinceLastSample);
                currentBytesPerSample = CalculateCurrentDataPerSample(sizeInBytes);
            }

            latestSampleTime = timestamp;

            // The factor falls by 0.01 per sample, so with the defaults it goes from 0.3 toward
            // 0.01 over roughly 29 samples, weighting early samples more heavily and later ones
            // more smoothly. The floor check allows it to overshoot the floor by up to one step.
            DecreaseSmoothingFactor();
        }

        /// <summary>
        /// Evaluates the data rate effect by adding to data rate calculations.
        /// </summary>
        /// <param name="timestamp">The timestamp for the event.</param>
        /// <param name="sizeInBytes">Size of the data of the event in bytes.</param>
        public double EvaluateAppend(DateTime timestamp, int sizeInBytes)
        {
            // Mirrors Append without changing any state, including the smoothing factor, so it
            // previews the rate the next sample would produce.
            double result;

            if (latestSampleTime == default(DateTime))
            {
                result = 0;
            }
            else if (currentSecondsPerSample == 0)
            {
                var secondsSinceLastSample = GetSecondsSinceLastSample(timestamp);
                var newCurrentDataPerSample = CalculateCurrentDataPerSample(sizeInBytes);
                // If the timestamp equals the previous one, this divides by a zero interval.
                result = newCurrentDataPerSample / secondsSinceLastSample;
            }
            else
            {
                var secondsSinceLastSample = GetSecondsSinceLastSample(timestamp);
                var newCurrentSecondsPerSample = CalculateCurrentSecondsPerSample(secondsSinceLastSample);
                var newCurrentDataPerSample = CalculateCurrentDataPerSample(sizeInBytes);
                result = newCurrentDataPerSample / newCurrentSecondsPerSample;
            }

            return result;
        }

        /// <summary>
        /// Resets the state of the calculation instance.
        /// </summary>
        public void Reset()
        {
            smoothingFactor = initialSmoothingFactor;
            currentSecondsPerSample = 0.0;
            currentBytesPerSample = 0.0;
            latestSampleTime = default(DateTime);
        }

        private void DecreaseSmoothingFactor()
        {
            if (smoothingFactor > lowestSmoothingFactor)
            {
                smoothingFactor -= SmoothingFactorDecreaseStep;
            }
        }

        private double CalculateCurrentSecondsPerSample(double secondsSinceLastSample)
        {
            // Exponential smoothing example: with factor 0.3, a 2 s gap and a current 1 s average,
            // the new value is 0.3 * 2 + 0.7 * 1 = 1.3 s.
            return smoothingFactor * secondsSinceLastSample + (1.0 - smoothingFactor) * currentSecondsPerSample;
        }

        private double GetSecondsSinceLastSample(DateTime sampleTime)
        {
            return (sampleTime - latestSampleTime).TotalSeconds;
        }

        private double CalculateCurrentDataPerSample(int size)
        {
            return smoothingFactor * size + (1.0 - smoothingFactor) * currentBytesPerSample;
        }
    }
}
