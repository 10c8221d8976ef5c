namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Retrieves information about the current CPU usage.
    /// </summary>
    public interface ICpuUsage
    {
        /// <summary>
        /// Gets the system and process load since the call that gave <paramref name="callHistory"/>.
        /// </summary>
        /// <param name="callHistory">The history of the previous call; null on the first call.</param>
        /// <returns>The result (null on the first call or where CPU times cannot be read) and the history for the next call.</returns>
        CpuUsageCallInfo GetCpuUsage(CpuUsageCallHistory callHistory);
    }
}
