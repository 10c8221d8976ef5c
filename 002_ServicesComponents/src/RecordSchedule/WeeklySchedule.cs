/*
 * Holds a named weekly time window, given as offsets within a day, plus the days it applies to. It
 * is validated once in the constructor and read-only afterwards.
 */
namespace Services.Components.RecordSchedule
{
    using System;
    using System.Collections.ObjectModel;
    using Core.Components.Api.Models;

    using Telvonex.Core.Contracts;

    public class WeeklySchedule
    {
        public WeeklySchedule(string name, TimeSpan startTime, TimeSpan endTime, ReadOnlyCollection<DayOfWeek> days, string id = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(name);
            // Together these checks keep the window inside one day. For example, 22:00 to 24:00
            // passes because endTime may equal exactly one day, while 22:00 to 02:00 fails because
            // endTime would not exceed startTime.
            Parameter.Requires(startTime < endTime, "endTime must be larger than startTime");
            Parameter.Requires(startTime >= TimeSpan.FromDays(0), "startTime mustn't be negative");
            Parameter.Requires(endTime <= TimeSpan.FromDays(1), "endTime mustn't be larger than 1 day");

            Name = name;
            // Id may stay null, and days is stored as given without a null check.
            Id = id;
            StartTime = startTime;
            EndTime = endTime;
            Days = days;
        }

        public string Name { get; private set; }
        
        public string Id { get; private set; }
        
        public TimeSpan StartTime { get; private set; }
        
        public TimeSpan EndTime { get; private set; }
        
        public ReadOnlyCollection<DayOfWeek> Days { get; private set; }
    }
} 
