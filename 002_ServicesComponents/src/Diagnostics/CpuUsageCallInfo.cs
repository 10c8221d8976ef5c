namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Information about the current CPU usage.
    /// </summary>
    public class CpuUsageCallInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CpuUsageCallInfo"/> class.
        /// </summary>
        /// <param name="result">The CPU usage call result.</param>
        /// <param name="history">The CPU usage call history.</param>
        public CpuUsageCallInfo(CpuUsageCallResult result, CpuUsageCallHistory history)
        {
            // Result is null on the first call, when either timing reading is unavailable, or when
            // no system CPU time has passed.
            Result = result;
            // Pass this history to the next GetCpuUsage call; it is never null when GetCpuUsage
            // returns.
            CallHistory = history;
        }

        /// <summary>
        /// Gets the CPU usage call result.
        /// </summary>
        /// <value>
        /// The CPU usage call result.
        /// </value>
        public CpuUsageCallResult Result { get; private set; }

        /// <summary>
        /// Gets the CPU usage call history.
        /// </summary>
        /// <value>
        /// The CPU usage call history.
        /// </value>
        public CpuUsageCallHistory CallHistory { get; private set; }
    }
}
