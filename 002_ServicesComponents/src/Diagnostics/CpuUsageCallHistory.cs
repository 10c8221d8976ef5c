using System;

namespace Services.Components.Diagnostics
{
    /// <summary>
    /// History of cpu usage calls.
    /// </summary>
    public class CpuUsageCallHistory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CpuUsageCallHistory"/> class.
        /// </summary>
        /// <param name="previousSystemTimingInfo">The previous system timing information.</param>
        /// <param name="previousProcessTimingInfo">The previous process timing information.</param>
        /// <param name="lastTimeCalled">The last time called UTC.</param>
        public CpuUsageCallHistory(SystemTimingInfo previousSystemTimingInfo, ProcessTimingInfo previousProcessTimingInfo, DateTime lastTimeCalled)
        {
            // Holds the raw cumulative counters from one measurement. The next call subtracts
            // these from its own readings to get the time used in between.
            PreviousSystemTimingInfo = previousSystemTimingInfo;
            // Must come from the same measurement as the system info, or the process share would
            // be computed over a different span.
            PreviousProcessTimingInfo = previousProcessTimingInfo;
            // UTC time from the time source, so the reported interval is not skewed by local clock
            // adjustments.
            LastTimeCalled = lastTimeCalled;
        }

        /// <summary>
        /// Gets the previous system timing information.
        /// </summary>
        /// <value>
        /// The previous system timing information.
        /// </value>
        public SystemTimingInfo PreviousSystemTimingInfo { get; set; }

        /// <summary>
        /// Gets the previous process timing information.
        /// </summary>
        /// <value>
        /// The previous process timing information.
        /// </value>
        public ProcessTimingInfo PreviousProcessTimingInfo { get; set; }

        /// <summary>
        /// Gets the last time called.
        /// </summary>
        /// <value>
        /// The last time called.
        /// </value>
        public DateTime LastTimeCalled { get; set; }
    }
}
