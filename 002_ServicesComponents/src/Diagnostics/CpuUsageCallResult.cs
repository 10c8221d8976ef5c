using System;

namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Result of the current CPU usage call.
    /// </summary>
    public class CpuUsageCallResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CpuUsageCallResult"/> class.
        /// </summary>
        /// <param name="totalLoad">The total load.</param>
        /// <param name="processLoad">The process load.</param>
        /// <param name="interval">The interval.</param>
        public CpuUsageCallResult(double totalLoad, double processLoad, TimeSpan interval)
        {
            // Both loads are percentages of the system CPU time elapsed since the previous
            // measurement, not of wall-clock time.
            TotalLoad = totalLoad;
            // Process time is divided by the same system CPU time as the total load, so the two
            // values can be compared directly.
            ProcessLoad = processLoad;
            // Wall-clock time between the two measurements, reported alongside the loads but not
            // used to compute them.
            Interval = interval;
        }

        /// <summary>
        /// Gets the total system load.
        /// </summary>
        /// <value>
        /// The total load.
        /// </value>
        public double TotalLoad { get; private set; }

        /// <summary>
        /// Gets the process load.
        /// </summary>
        /// <value>
        /// The process load.
        /// </value>
        public double ProcessLoad { get; private set; }

        /// <summary>
        /// Gets the time between the last call.
        /// </summary>
        /// <value>
        /// The interval.
        /// </value>
        public TimeSpan Interval { get; private set; }
    }
}
