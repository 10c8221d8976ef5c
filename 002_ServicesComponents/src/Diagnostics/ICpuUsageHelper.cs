namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Reads the cumulative CPU times of the system and of the current process.
    /// </summary>
    internal interface ICpuUsageHelper
    {
        /// <summary>
        /// Gets the system's idle, kernel and user times, summed over all processors; null where
        /// they cannot be read.
        /// </summary>
        SystemTimingInfo GetSystemTimes();

        /// <summary>
        /// Gets the current process's creation time and kernel and user times; null where they
        /// cannot be read.
        /// </summary>
        ProcessTimingInfo GetCurrentProcessTimeInfo();
    }
}
