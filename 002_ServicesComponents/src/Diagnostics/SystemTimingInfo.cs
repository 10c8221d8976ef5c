using System;

namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Timing information about the CPU.
    /// </summary>
    public class SystemTimingInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTimingInfo"/> class.
        /// </summary>
        /// <param name="idleTime">The idle time.</param>
        /// <param name="kernelTime">The kernel time.</param>
        /// <param name="userTime">The user time.</param>
        public SystemTimingInfo(TimeSpan idleTime, TimeSpan kernelTime, TimeSpan userTime)
        {
            // Cumulative idle time summed over all processors; in the load calculation it counts
            // as part of kernel time.
            IdleTime = idleTime;
            // Includes idle time, so kernel plus user is the total CPU time and idle is subtracted
            // from it to get the busy time.
            KernelTime = kernelTime;
            // Totals only grow, so only the difference between two readings is used.
            UserTime = userTime;
        }

        /// <summary>
        /// Gets the idle time.
        /// </summary>
        /// <value>
        /// The idle time.
        /// </value>
        public TimeSpan IdleTime { get; private set; }

        /// <summary>
        /// Gets the kernel time.
        /// </summary>
        /// <value>
        /// The kernel time.
        /// </value>
        public TimeSpan KernelTime { get; private set; }

        /// <summary>
        /// Gets the user time.
        /// </summary>
        /// <value>
        /// The user time.
        /// </value>
        public TimeSpan UserTime { get; private set; }
    }
}
