/*
 * Measures how far a device clock is from the local clock, correcting for half the request time.
 * It then uses such a difference to estimate a stop time when none was recorded. The value from
 * GetTimeDifferenceAsync is in the form GetAdjustedStopTime takes as its last argument.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.DateAndTime;

namespace Services.Components.Recordings
{
    public class TimeDifferenceHelper : ITimeDifferenceHelper
    {
        private readonly ITimeSource timeSource;
        private readonly IDateClient dateClient;

        public TimeDifferenceHelper(ITimeSource timeSource, IDateClient dateClient)
        {
            this.timeSource = timeSource;
            this.dateClient = dateClient;
        }

        public async Task<TimeSpan> GetTimeDifferenceAsync(VapixDevice device, CancellationToken ct)
        {
            try
            {
                var stopwatch = Stopwatch.StartNew();
                DateTime deviceTime = await dateClient.GetDateAndTimeAsync(device, ct);
                stopwatch.Stop();
                DateTime localTime = timeSource.GetLocalTime();
                // Half the measured request time is taken as the delay between the device reading
                // its clock and the reply arriving, so local time is moved back by that much.
                TimeSpan halfPing = TimeSpan.FromTicks(stopwatch.ElapsedTicks / 2);
                DateTime localTimeWithoutPing = localTime - halfPing;
                // Positive when the local clock is ahead of the device.
                TimeSpan timeDifference = localTimeWithoutPing - deviceTime;
                Log.Info(
                    "{0}:{1} has time difference of {2}",
                    device.Address, device.Port, timeDifference);
                return timeDifference;
            }
            catch (VapixException e)
            {
                Log.Warn(
                    "Failed to get time for {0}:{1}, {2}",
                    device.Address, device.Port, e);
                // Only a VapixException is caught. The device is then treated as in sync, and the
                // caller gets zero instead of the error.
                return TimeSpan.Zero;
            }
        }

        public DateTime GetAdjustedStopTime(DateTime searchTime, DateTime startTime,
            DateTimeOffset startTimeLocal, DateTime? stopTime, TimeSpan timeDifference)
        {
            // A known stop time is returned unchanged, and the clock difference is ignored.
            if (stopTime.HasValue)
            {
                return stopTime.Value;
            }

            TimeSpan localTimeZoneOffset = timeSource.LocalTimeZoneInfo.GetUtcOffset(startTime);
            // Removes the part of the clock difference that comes from time-zone offsets. For
            // example, a local offset of +2 h, a start recorded at +1 h and a difference of 3 h
            // leave 2 h, so a 12:00 search gives 10:00.
            TimeSpan reducedUtcOffsetDifference = localTimeZoneOffset - startTimeLocal.Offset;
            TimeSpan reducedTimeDifference = timeDifference - reducedUtcOffsetDifference;
            return searchTime - reducedTimeDifference;
        }
    }
}
