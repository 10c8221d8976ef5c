namespace Services.Components.Recordings
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.DateAndTime;

    /// <summary>
    ///     The members of <see cref="TimeDifferenceHelper" />.
    /// </summary>
    public interface ITimeDifferenceHelper
    {
        /// <summary>Get time difference.</summary>
        Task<TimeSpan> GetTimeDifferenceAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Get adjusted stop time.</summary>
        DateTime GetAdjustedStopTime(DateTime searchTime, DateTime startTime, DateTimeOffset startTimeLocal, DateTime? stopTime, TimeSpan timeDifference);
    }
}
