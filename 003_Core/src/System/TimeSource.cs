/*
 * Implements ITimeSource with the system clock, the local time zone and real delays, so code
 * written against the interface runs on actual time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace System
{
    public class TimeSource : ITimeSource
    {
        public TimeZoneInfo LocalTimeZoneInfo
        {
            get { return TimeZoneInfo.Local; }
        }
        
        public DateTime GetLocalTime()
        {
            return DateTime.Now;
        }

        public DateTime GetUtcTime()
        {
            return DateTime.UtcNow;
        }

        public Task DelayAsync(TimeSpan dueTime, CancellationToken ct)
        {
            return TaskEx.Delay(dueTime, ct);
        }

        /// <summary>
        /// Returns a source that cancels after dueTime, owned by the caller; if CancelAfter throws,
        /// the finally block disposes it because the local has not yet been cleared.
        /// </summary>
        public CancellationTokenSource CreateCtsCanceledAfter(TimeSpan dueTime)
        {
            CancellationTokenSource cts = null;

            try
            {
                cts = new CancellationTokenSource();
                cts.CancelAfter(dueTime);

                CancellationTokenSource returnedTokenSource = cts;
                cts = null;
                return returnedTokenSource;
            }
            finally
            {
                if (cts != null)
                {
                    cts.Dispose();
                }
            }
        }
    }
}
