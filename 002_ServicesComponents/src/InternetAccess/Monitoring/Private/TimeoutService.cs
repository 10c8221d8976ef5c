/*
 * Tracks, per camera serial number, when its timeout window started and reports whether more than
 * a set span (20 seconds by default) has passed. The window starts on the first IsTimeout query
 * and is cleared by RemoveTimeout.
 */
using System;
using System.Collections.Concurrent;
using Telvonex.Core;
using Telvonex.Core.Async;

namespace Services.Components.InternetAccess.Monitoring.Private
{
    internal class TimeoutService : ITimeoutService
    {
        private const int DefaultTimeoutMilliseconds = 20000;
        private readonly ITimeSource timeSource;
        private readonly ConcurrentDictionary<string, DateTime> lastTimeStatus;
        private readonly TimeSpan timeOut;

        public TimeoutService(ITimeSource timeSource, int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            this.timeSource = timeSource;
            lastTimeStatus = new ConcurrentDictionary<string, DateTime>();
            timeOut = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        }

        public bool IsTimeout(string serialNumber)
        {
            // A first query records the current time and returns false; with the default span, a
            // query 20 s later is false and 25 s later true, because elapsed time must exceed the
            // span.
            if (lastTimeStatus.TryAdd(serialNumber, timeSource.GetUtcTime()))
            {
                return false;
            }

            DateTime result;
            return lastTimeStatus.TryGetValue(serialNumber, out result) && timeSource.GetUtcTime() - result > timeOut;
        }

        public void RemoveTimeout(string serialNumber)
        {
            DateTime removedTime;
            lastTimeStatus.TryRemove(serialNumber, out removedTime);
        }
    }
}
