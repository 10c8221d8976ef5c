/*
 * Holds one event's start time, end time and weekly recurrence, all set only in the constructor; a
 * null recurrence is rejected, but the two times are not checked against each other.
 */
namespace Services.Components.RecordSchedule
{
    using System;

    using Telvonex.Core.Contracts;

    public class Vevent
    {
        public Vevent(DateTime startTime, DateTime endTime, VeventWeeklyRecurrence recurrence)
        {
            Parameter.RequiresNotNull(recurrence, "recurrence");

            StartTime = startTime;
            EndTime = endTime;
            Recurrence = recurrence;
        }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public VeventWeeklyRecurrence Recurrence { get; private set; }
    }
}
