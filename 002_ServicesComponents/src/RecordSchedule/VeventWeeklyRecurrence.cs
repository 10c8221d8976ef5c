namespace Services.Components.RecordSchedule
{
    using System;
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
            // True when every day of this instance appears in the other, so a subset counts as
            // equal and the check is not symmetric; duplicate days make Count exceed the distinct
            // intersection, so equality fails.
            return this.Days.ToList().Intersect(other.Days).Count() == this.Days.Count;
        }
    }
}
