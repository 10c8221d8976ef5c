/*
 * Decides frame by frame whether video frames may pass, so the delivered rate stays under Limit.
 * Once a frame is excluded, later frames are refused until the next sync point. One calculator
 * tracks the rate of included frames and another the rate of all sync points seen. Callers ask
 * ShouldInclude, then report the outcome with Include or Exclude, which update the calculators.
 * Timestamps must strictly increase across Include and Exclude calls. Reset clears the rate
 * history and waits for a sync point again.
 */
namespace Services.Components.MediaStreaming.Private
{
    using System;
    using System.Globalization;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;

    internal class MediaFrameRateLimiter : IMediaFrameRateLimiter
    {
        private readonly ILog log = Log.Create();

        /// <summary>
        /// Fed only by Include, so it reflects the delivered rate. Exclude only evaluates against
        /// it.
        /// </summary>
        private readonly FrameRateCalculator effectiveFrameRateCalculator;

        /// <summary>
        /// Fed on both Include and Exclude, so it tracks the source's sync point rate whatever the
        /// decision.
        /// </summary>
        private readonly FrameRateCalculator syncPointFrameRateCalculator;

        /// <summary>
        /// Starts at zero. Until it is set, any positive evaluated rate exceeds it.
        /// </summary>
        private double limit;
        
        /// <summary>
        /// True after Reset and after every Exclude. A sync point clears it.
        /// </summary>
        private bool isWaitingForSyncPoint;

        private DateTime latestTimestamp;

        /// <summary>
        /// The default effective factor of 0.03 smooths slowly. The sync point factor of 0.3 reacts
        /// faster.
        /// </summary>
        public MediaFrameRateLimiter(double effectiveSmoothingFactor = 0.03, double syncPointSmoothingFactor = 0.3)
        {
            Parameter.Requires(0.0 <= effectiveSmoothingFactor);
            Parameter.Requires(effectiveSmoothingFactor <= 1.0);
            Parameter.Requires(0.0 <= syncPointSmoothingFactor);
            Parameter.Requires(syncPointSmoothingFactor <= 1.0);

            this.effectiveFrameRateCalculator = new FrameRateCalculator(effectiveSmoothingFactor);
            this.syncPointFrameRateCalculator = new FrameRateCalculator(syncPointSmoothingFactor);

            this.Reset();
        }

        public double Limit
        {
            get
            {
                return this.limit;
            }

            set
            {
                Parameter.Requires(value > 0);

                this.log.Debug("Set video frame rate limit: {0:F1} fps", value);

                this.limit = value;
            }
        }

        public bool IsFrameRateLimited { get; private set; }

        public void Include(DateTime timestamp, bool isSyncPoint)
        {
            ThrowIfDecreasingTimestamp(timestamp);

            if (this.isWaitingForSyncPoint)
            {
                // Include of a non-sync frame while waiting throws, so Include must follow a true
                // result from ShouldInclude.
                if (!isSyncPoint)
                {
                    throw new MediaException("Received non sync point when waiting for sync point.");
                }
            }

            this.isWaitingForSyncPoint = false;

            this.LogIncludingFrame(timestamp, isSyncPoint);

            this.effectiveFrameRateCalculator.Append(timestamp);
            if (isSyncPoint)
            {
                this.syncPointFrameRateCalculator.Append(timestamp);
            }

            this.latestTimestamp = timestamp;
        }

        public void Exclude(DateTime timestamp, bool isSyncPoint)
        {
            ThrowIfDecreasingTimestamp(timestamp);

            if (isSyncPoint)
            {
                this.syncPointFrameRateCalculator.Append(timestamp);
            }

            var evaluatedFrameRate = this.effectiveFrameRateCalculator.EvaluateAppend(timestamp);

            this.LogExcludingFrame(timestamp, isSyncPoint, evaluatedFrameRate);

            this.isWaitingForSyncPoint = true;
            // Reset does not clear this flag, so it stays true once any frame has been excluded.
            this.IsFrameRateLimited = true;

            this.latestTimestamp = timestamp;
        }

        public bool ShouldInclude(DateTime timestamp, bool isSyncPoint)
        {
            // A sync point clears the waiting state even if it is then rejected. The following
            // Exclude sets the state again.
            if (isSyncPoint)
            {
                this.isWaitingForSyncPoint = false;
            }

            if (this.isWaitingForSyncPoint)
            {
                return false;
            }

            // The timestamp check comes after the waiting check, so a non-sync frame refused while
            // waiting is never checked.
            ThrowIfDecreasingTimestamp(timestamp);

            var evaluatedFrameRate = this.effectiveFrameRateCalculator.EvaluateAppend(timestamp);
            // A sync point is dropped only if its sync rate and the effective rate would both
            // exceed Limit. Example with limit 10: a sync rate of 12 and an effective rate of 8
            // keep the frame.
            var shouldExcludeSyncPoint =
                isSyncPoint
                && this.ShouldExcludeSyncPoint(
                    this.syncPointFrameRateCalculator.EvaluateAppend(timestamp), 
                    evaluatedFrameRate);
            // A non-sync frame is dropped if the current sync point rate already exceeds Limit, or
            // if including it would push the effective rate over Limit.
            var shouldExcludeNonSyncPoint = !isSyncPoint && this.ShouldExcludeNonSyncPoint(evaluatedFrameRate);

            return !shouldExcludeSyncPoint && !shouldExcludeNonSyncPoint;
        }

        public void Reset()
        {
            this.effectiveFrameRateCalculator.Reset();
            this.syncPointFrameRateCalculator.Reset();

            this.isWaitingForSyncPoint = true;

            // MinValue lets any later timestamp pass the increasing check.
            this.latestTimestamp = DateTime.MinValue;
        }

        private void LogIncludingFrame(DateTime timestamp, bool isSyncPoint)
        {
            this.log.Trace(
                () =>
                string.Format(
                    CultureInfo.InvariantCulture, 
                    "Including {0:HH:mm:ss.fffffff}, sync point {1}, effective rate {2:F2}, sync rate: {3:F2}", 
                    timestamp, 
                    isSyncPoint, 
                    this.effectiveFrameRateCalculator.CurrentFrameRate, 
                    this.syncPointFrameRateCalculator.CurrentFrameRate));
        }

        private void LogExcludingFrame(DateTime timestamp, bool isSyncPoint, double evaluatedFrameRate)
        {
            this.log.Trace(
                () =>
                string.Format(
                    CultureInfo.InvariantCulture, 
                    "Excluding {0:HH:mm:ss.fffffff}, sync point {1}, effective rate {2:F2}, sync rate: {3:F2}", 
                    timestamp, 
                    isSyncPoint, 
                    evaluatedFrameRate, 
                    this.syncPointFrameRateCalculator.CurrentFrameRate));
        }

        private bool ShouldExcludeSyncPoint(double evaluatedSyncPointFrameRate, double evaluatedFrameRate)
        {
            return (evaluatedSyncPointFrameRate > this.Limit) && (evaluatedFrameRate > this.Limit);
        }

        private bool ShouldExcludeNonSyncPoint(double evaluatedFrameRate)
        {
            return (this.syncPointFrameRateCalculator.CurrentFrameRate > this.Limit)
                   || (evaluatedFrameRate > this.Limit);
        }

        private void ThrowIfDecreasingTimestamp(DateTime timestamp)
        {
            // Equal timestamps are rejected as well as earlier ones.
            if (timestamp <= this.latestTimestamp)
            {
                throw new MediaException(
                    "Timestamp {0:HH:mm:ss.fffffff} should be higher than latest timestamp {1:HH:mm:ss.fffffff}.", 
                    timestamp, 
                    this.latestTimestamp);
            }
        }
    }
}
