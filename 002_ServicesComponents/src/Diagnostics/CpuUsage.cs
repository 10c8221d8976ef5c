using System;

namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Retrieves information about the current CPU usage.
    /// </summary>
    internal class CpuUsage : ICpuUsage
    {
        /// <summary>
        /// Returns null system or process readings where CPU time monitoring is unsupported.
        /// </summary>
        private readonly ICpuUsageHelper cpuUsageHelper;

        private readonly ITimeSource timeSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="CpuUsage"/> class.
        /// </summary>
        /// <param name="cpuUsageHelper">The CPU usage helper.</param>
        /// <param name="timeSource">The time source.</param>
        public CpuUsage(ICpuUsageHelper cpuUsageHelper, ITimeSource timeSource)
        {
            this.cpuUsageHelper = cpuUsageHelper;
            this.timeSource = timeSource;
        }

        /// <summary>
        /// Gets the CPU usage.
        /// </summary>
        /// <param name="callHistory">The call history.</param>
        /// <returns></returns>
        public CpuUsageCallInfo GetCpuUsage(CpuUsageCallHistory callHistory)
        {
            var currentSystemInfo = cpuUsageHelper.GetSystemTimes();
            var currentProcessInfo = cpuUsageHelper.GetCurrentProcessTimeInfo();

            /* Don't attempt to calculate CPU usage if either of these is null. 
             * It will cause the call to return null and make any subsequent call on systems that doesn't
             * support CPU usage monitoring to be invalid.
             */
            if (currentSystemInfo == null || currentProcessInfo == null)
            {
                // Returns the previous history unchanged, so a failed reading does not replace a
                // good baseline with an empty one.
                return new CpuUsageCallInfo(null, callHistory);
            }
            
            var currentCallTime = timeSource.GetUtcTime();

            CpuUsageCallResult callResult = null;

            if (callHistory != null)
            {
                // Assumes a non-null history always carries both previous readings, which holds
                // for histories built by this method.
                TimeSpan kernelTimeSinceLastCall = currentSystemInfo.KernelTime.Subtract(callHistory.PreviousSystemTimingInfo.KernelTime);
                TimeSpan userTimeSinceLastCall = currentSystemInfo.UserTime.Subtract(callHistory.PreviousSystemTimingInfo.UserTime);
                TimeSpan cpuTimeSinceLastSystemCall = kernelTimeSinceLastCall + userTimeSinceLastCall;

                TimeSpan kernelTimeSinceLastProcessCall = currentProcessInfo.KernelTime.Subtract(callHistory.PreviousProcessTimingInfo.KernelTime);
                TimeSpan userTimeSinceLastProcessCall = currentProcessInfo.UserTime.Subtract(callHistory.PreviousProcessTimingInfo.UserTime);
                TimeSpan cpuTimeSinceLastProcessCall = kernelTimeSinceLastProcessCall + userTimeSinceLastProcessCall;

                TimeSpan idleTimeSinceLastCall = currentSystemInfo.IdleTime.Subtract(callHistory.PreviousSystemTimingInfo.IdleTime);

                // Guards against division by zero when two calls fall within one counter tick; the
                // history still advances in that case.
                if (cpuTimeSinceLastSystemCall.TotalMilliseconds > 0)
                {
                    TimeSpan intervalSinceLastCall = currentCallTime.Subtract(callHistory.LastTimeCalled);
                    // Kernel time includes idle time, so idle is taken out of kernel plus user.
                    // Example: 100 ms CPU time with 75 ms idle gives 25%. Coarse counters can push
                    // the result below zero.
                    double totalSystemLoad = 100.0 - (100.0 * idleTimeSinceLastCall.Ticks / cpuTimeSinceLastSystemCall.Ticks); // sometimes CPU kernel time is less than idle time due to time granularity issues
                    // Share of all CPU time in the interval, across all cores: 10 ms of process
                    // time out of 100 ms of system time gives 10%.
                    double currentProcessLoad = 100.0 * cpuTimeSinceLastProcessCall.Ticks / cpuTimeSinceLastSystemCall.Ticks;

                    callResult = new CpuUsageCallResult(totalSystemLoad, currentProcessLoad, intervalSinceLastCall);
                }
            }

            // The current readings become the baseline for the next call even when no result could
            // be computed.
            var callHistoryInfo = new CpuUsageCallHistory(currentSystemInfo, currentProcessInfo, currentCallTime);
            return new CpuUsageCallInfo(callResult, callHistoryInfo);
        }
    }
}
