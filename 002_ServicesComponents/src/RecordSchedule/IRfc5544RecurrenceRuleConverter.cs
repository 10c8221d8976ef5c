/*
 * Declares the two-way conversion between a weekly recurrence and its RFC 5545 recurrence rule
 * text, so callers can depend on this contract instead of the converter itself.
 */
namespace Services.Components.RecordSchedule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    ///     The members of <see cref="Rfc5544RecurrenceRuleConverter" />.
    /// </summary>
    public interface IRfc5544RecurrenceRuleConverter
    {
        string BuildString(VeventWeeklyRecurrence vevent);

        VeventWeeklyRecurrence Parse(string rfc5545RecurrenceRule);
    }
}
