namespace Services.Components.RecordSchedule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Schedules;

    /// <summary>
    ///     The members of <see cref="RecordScheduleService" />.
    /// </summary>
    public interface IRecordScheduleService
    {
        /// <summary>List record schedules.</summary>
        Task<IList<WeeklySchedule>> ListRecordSchedulesAsync(string address, int port, NetworkCredential credentials, CancellationToken ct);

        /// <summary>Add record schedule.</summary>
        Task<string> AddRecordScheduleAsync(string address, int port, NetworkCredential credentials, WeeklySchedule schedule);

        /// <summary>Remove record schedule.</summary>
        Task RemoveRecordScheduleAsync(string address, int port, NetworkCredential credentials, string scheduleId);
    }
}
