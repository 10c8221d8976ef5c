/*
 * Lists, adds and removes weekly recording schedules on a device that is reached by address, port
 * and credentials, through the action rule client. Adding turns a WeeklySchedule into a VEVENT
 * string through the converter. Listing parses each stored definition back, and keeps only entries
 * that have a name, a definition, at least one day, and a start and end within one day. Each call
 * builds its own VapixDevice, so no device state is kept between calls.
 */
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

namespace Services.Components.RecordSchedule
{
    public class RecordScheduleService : IRecordScheduleService
    {
        /// <summary>
        /// Anchor date for times of day: a schedule's StartTime and EndTime are added to it to form
        /// the full DateTimes that a VEVENT needs.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        private readonly IActionRuleClient actionRuleClient;
        private readonly IRfc5545VeventConverter veventConverter;

        public RecordScheduleService(IActionRuleClient actionRuleClient, IRfc5545VeventConverter veventConverter)
        {
            Parameter.RequiresNotNull(actionRuleClient);
            Parameter.RequiresNotNull(veventConverter);
            this.actionRuleClient = actionRuleClient;
            this.veventConverter = veventConverter;
        }

        public async Task<IList<WeeklySchedule>> ListRecordSchedulesAsync(string address, int port, NetworkCredential credentials, CancellationToken ct)
        {
            var device = new VapixDevice(address, port, credentials);
            return HandleListSchedules(await this.actionRuleClient.ListSchedulesAsync(device, ct));
        }

        public async Task<string> AddRecordScheduleAsync(string address, int port, NetworkCredential credentials, WeeklySchedule schedule)
        {
            var device = new VapixDevice(address, port, credentials);
            var dummyDate = UnixEpoch;
            // For example, 08:00 and 17:30 become 1970-01-01 08:00 and 1970-01-01 17:30. Listing
            // reads back only the time of day and the duration, so the date part is never used
            // again.
            var vevent = new Vevent(dummyDate.Add(schedule.StartTime), dummyDate.Add(schedule.EndTime), new VeventWeeklyRecurrence(schedule.Days));
            var veventString = this.veventConverter.BuildString(vevent);
            var newSchedule = new Telvonex.Vapix.ActionRules.Schedules.Schedule(schedule.Name, veventString);
            // Returns the string the client gives back for the new schedule; a caller can pass it
            // to RemoveRecordScheduleAsync as scheduleId.
            return await this.actionRuleClient.AddScheduleAsync(device, newSchedule);
        }

        public async Task RemoveRecordScheduleAsync(string address, int port, NetworkCredential credentials, string scheduleId)
        {
            var device = new VapixDevice(address, port, credentials);
            await this.actionRuleClient.RemoveScheduleAsync(device, scheduleId);
        }

        private IList<WeeklySchedule> HandleListSchedules(IEnumerable<Telvonex.Vapix.ActionRules.Schedules.Schedule> result)
        {
            IList<WeeklySchedule> list = new List<WeeklySchedule>();
            foreach (var telvonexSchedule in result)
            {
                // Entries with a blank name or definition are skipped with a warning; entries
                // rejected by the later checks are skipped without logging.
                if (string.IsNullOrWhiteSpace(telvonexSchedule.Name) || string.IsNullOrWhiteSpace(telvonexSchedule.ScheduleDefinition))
                {
                    Log.Warn("Hiding schedule with no name or definition");
                    continue;
                }
                // A null result means the definition could not be read. Such entries are dropped,
                // and so are recurrences with no days.
                var vevent = this.veventConverter.TryParse(telvonexSchedule.ScheduleDefinition);
                if (vevent == null ||
                    !vevent.Recurrence.Days.Any())
                {
                    continue;
                }
                var scheduleStartTime = vevent.StartTime.TimeOfDay;
                // The end is derived as the start's time of day plus the event's duration, not as
                // the end's own time of day. An event from 22:00 to 02:00 the next day gives 22:00
                // + 4h = 26:00, which the check below rejects.
                var scheduleEndTime = scheduleStartTime + vevent.EndTime.Subtract(vevent.StartTime);
                if (!IsStartAndEndTimeValid(scheduleStartTime, scheduleEndTime))
                {
                    continue;
                }
                var item = new WeeklySchedule(telvonexSchedule.Name, scheduleStartTime, scheduleEndTime, vevent.Recurrence.Days, telvonexSchedule.Id);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Accepts a strictly increasing range inside 0 to 24 hours: 00:00 to 24:00 passes, while
        /// an equal start and end fails.
        /// </summary>
        private static bool IsStartAndEndTimeValid(TimeSpan startTime, TimeSpan endTime)
        {
            return endTime > startTime
                    && startTime >= TimeSpan.FromDays(0)
                    && endTime <= TimeSpan.FromDays(1);
        }
    }
}
