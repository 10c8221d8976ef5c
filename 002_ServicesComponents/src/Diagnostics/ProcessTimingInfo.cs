using System;

namespace Services.Components.Diagnostics
{
    /// <summary>
    /// Information about the current process execution time.
    /// </summary>
    public class ProcessTimingInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessTimingInfo"/> class.
        /// </summary>
        /// <param name="creationTime">The creation time.</param>
        /// <param name="exitTime">The exit time.</param>
        /// <param name="kernelTime">The kernel time.</param>
        /// <param name="userTime">The user time.</param>
        public ProcessTimingInfo(DateTime creationTime, DateTime? exitTime, TimeSpan kernelTime, TimeSpan userTime)
        {
            // Holds cumulative times for the current process; a single reading is meaningful only
            // as the difference from an earlier one.
            CreationTime = creationTime;
            // Nullable because a running process has no exit time.
            ExitTime = exitTime;
            // Kernel and user times are summed and differenced between calls to get the CPU time
            // the process used in an interval.
            KernelTime = kernelTime;
            // Totals grow over the life of the process, so later readings should never be smaller
            // than earlier ones.
            UserTime = userTime;
        }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// Gets the exit time.
        /// </summary>
        /// <value>
        /// The exit time.
        /// </value>
        public DateTime? ExitTime { get; private set; }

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
