namespace Services.Components.RecordSchedule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Telvonex.Core.Contracts;

    using Core.Components.Api.Models;

    /// <summary>
    /// Represents a weekly recurrence of a vevent.
    /// </summary>
    public class VeventWeeklyRecurrence : IEquatable<VeventWeeklyRecurrence>
    {
        public VeventWeeklyRecurrence(ReadOnlyCollection<DayOfWeek> days)
        {
            Parameter.RequiresNotNull(days, "days");
            // Copies into a new wrapper so later changes through the caller's list do not show up
            // here.
            Days = new ReadOnlyCollection<DayOfWeek>(days);
        }

        public ReadOnlyCollection<DayOfWeek> Days { get; private set; }

        public bool Equals(VeventWeeklyRecurrence other)
        {
            // True when both instances contain the same set of days, ignoring order and duplicates.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return new HashSet<DayOfWeek>(this.Days).SetEquals(other.Days);
        }
    }
}
