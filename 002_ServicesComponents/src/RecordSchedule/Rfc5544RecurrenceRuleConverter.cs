/*
 * Converts between a weekly recurrence and RRULE-style text. BuildString writes FREQ=WEEKLY
 * followed, when there are days, by a BYDAY list of two-letter codes in the collection's order.
 * Parse matches the text against patterns from Rfc5544Regex and accepts only a WEEKLY frequency
 * with interval 1. It raises Rfc5545ParseException for a missing FREQ, another frequency, a bad or
 * different interval, or an empty BYDAY value, while unknown day or frequency names raise
 * InvalidOperationException instead. The helpers are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Services.Components.RecordSchedule
{
    public class Rfc5544RecurrenceRuleConverter : IRfc5544RecurrenceRuleConverter
    {
        /// <summary>
        /// Tuesday and Saturday give "FREQ=WEEKLY;BYDAY=TU,SA", and no days gives "FREQ=WEEKLY".
        /// Duplicate days are written as given.
        /// </summary>
        public string BuildString(VeventWeeklyRecurrence vevent)
        {
            var rruleSb = new StringBuilder();
            // FREQ
            rruleSb.Append("FREQ=");
            rruleSb.Append("WEEKLY");
            // BYDAY
            if (vevent.Days.Any())
            {
                rruleSb.Append(";");
                rruleSb.Append(BuildWeekdaysString(vevent.Days));
            }
            return rruleSb.ToString();
        }

        /// <summary>
        /// The checks run in order: FREQ presence, frequency type, days, then interval. The first
        /// failing check throws.
        /// </summary>
        public VeventWeeklyRecurrence Parse(string rfc5545RecurrenceRule)
        {
            // search for FREQ (recurrence type)
            var freqMatch = Rfc5544Regex.GetFrequencyExpression.Match(rfc5545RecurrenceRule);
            if (!freqMatch.Success || string.IsNullOrWhiteSpace(freqMatch.Result("${freq}")))
            {
                var description = string.Format(CultureInfo.InvariantCulture, "The FREQ parameter in {0} is not found or not set, this parameter is required.", rfc5545RecurrenceRule);
                throw new Rfc5545ParseException(description, null);
            }

            // The text captured by the freq group is what the type, BYDAY and INTERVAL helpers
            // search in.
            var freqValue = freqMatch.Result("${freq}");
            var recurrenceType = ParseRecurrenceType(freqValue);
            var weekdays = new List<DayOfWeek>();
            // This initial 1 is replaced by ParseInterval, which also returns 1 when it finds no
            // interval.
            var interval = 1;
            // Check recurrence type
            if (recurrenceType == VeventRecurrenceType.Weekly)
            {
                // Parse byday
                weekdays = ParseByday(freqValue);
            }
            else
            {
                var description = string.Format(CultureInfo.InvariantCulture, "This implementation do not support other recurrence type than WEEKLY. {0}.", rfc5545RecurrenceRule);
                throw new Rfc5545ParseException(description, null);
            }

            // Only exactly 1 passes here: 2 or more throw at this point, while values below 1 have
            // already thrown inside ParseInterval.
            interval = ParseInterval(freqValue);
            if (interval != 1)
            {
                var description = string.Format(CultureInfo.InvariantCulture, "This implementation do not support other interval than 1. {0}.", rfc5545RecurrenceRule);
                throw new Rfc5545ParseException(description, null);
            }

            // Days keep the order in which they were found, and duplicates are not removed.
            return new VeventWeeklyRecurrence(weekdays.AsReadOnly());
        }

        private static string BuildWeekdaysString(ReadOnlyCollection<DayOfWeek> weekdays)
        {
            var bydayParam = new StringBuilder();
            bydayParam.Append("BYDAY=");
            // A comma goes only between items, so three days give "BYDAY=MO,WE,FR".
            for (var i = 0; i < weekdays.Count; i++)
            {
                bydayParam.Append(BuildWeekdayString(weekdays[i]));
                if (i < weekdays.Count - 1)
                {
                    bydayParam.Append(",");
                }
            }
            return bydayParam.ToString();
        }
        
        private static string BuildWeekdayString(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday: return "MO";
                case DayOfWeek.Tuesday: return "TU";
                case DayOfWeek.Wednesday: return "WE";
                case DayOfWeek.Thursday: return "TH";
                case DayOfWeek.Friday: return "FR";
                case DayOfWeek.Saturday: return "SA";
                case DayOfWeek.Sunday: return "SU";
                // Reached only for a DayOfWeek value outside the seven named members, such as a
                // cast integer.
                default:
                    var message = string.Format(CultureInfo.InvariantCulture, "Unknown weekday {0}", dayOfWeek);
                    throw new InvalidOperationException(message);
            }
        }

        // Example: FREQ=WEEKLY. Interval parameter is optional. Incrementation of interval will add recurence schedule every interval. 
        // The recurrence schedule will be placed, always interval after date given by last parameter.
        private static int ParseInterval(string freqValue)
        {
            var interval = 1; // default
            var intervalMatch = Rfc5544Regex.GetIntervalExpression.Match(freqValue);
            // If there is no match, or the captured value is empty, the default of 1 is returned.
            if (intervalMatch.Success)
            {
                var intervalValue = intervalMatch.Result("${interval}");
                if (!string.IsNullOrEmpty(intervalValue))
                {
                    try
                    {
                        // Only FormatException is wrapped. A number too large for int raises
                        // OverflowException, which propagates as it is.
                        interval = int.Parse(intervalValue, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException exception)
                    {
                        var description = string.Format(CultureInfo.InvariantCulture, "Unable to parse the INTERVAL parameter in RRULE:FREQ={0}.", freqValue);
                        throw new Rfc5545ParseException(description, exception);
                    }
                    // Zero and negative values are rejected here.
                    if (interval < 1)
                    {
                        var description = string.Format(CultureInfo.InvariantCulture, "The value of interval must me larger than 1, RRULE:FREQ={0}.", freqValue);
                        throw new Rfc5545ParseException(description, null);
                    }
                }
            }
            return interval;
        }

        // Example: RRULE:FREQ=WEEKLY;BYDAY=TU,WE,SA
        private static List<DayOfWeek> ParseByday(string freqValue)
        {
            var weekdays = new List<DayOfWeek>();
            var bydayMatch = Rfc5544Regex.GetBydayExpression.Match(freqValue);
            // When no BYDAY is found, an empty list is returned without error. Parse then yields a
            // recurrence with no days, which RecordScheduleService drops when listing.
            if (bydayMatch.Success)
            {
                var weekdaysString = bydayMatch.Result("${byday}");
                // A BYDAY that is present with a blank value throws, unlike a BYDAY that is
                // absent.
                if (!string.IsNullOrWhiteSpace(weekdaysString))
                {
                    var weekdayList = ParseCommaDelimitedList(weekdaysString);
                    foreach (var day in weekdayList)
                    {
                        // Any item that is not one of the seven codes makes ParseDayOfWeek throw,
                        // which aborts the whole parse.
                        weekdays.Add(ParseDayOfWeek(day));
                    }
                }
                else
                {
                    var description = string.Format(CultureInfo.InvariantCulture, "Unable to parse the BYDAY parameter in RRULE:FREQ={0}.", freqValue);
                    throw new Rfc5545ParseException(description, null);
                }
            }
            return weekdays;
        }

        private static DayOfWeek ParseDayOfWeek(string weekday)
        {
            // The comparisons ignore case, so "tu" and "TU" both give Tuesday.
            if (weekday.Equals("SU", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Sunday;
            }
            if (weekday.Equals("MO", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Monday;
            }
            if (weekday.Equals("TU", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Tuesday;
            }
            if (weekday.Equals("WE", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Wednesday;
            }
            if (weekday.Equals("TH", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Thursday;
            }
            if (weekday.Equals("FR", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Friday;
            }
            if (weekday.Equals("SA", StringComparison.OrdinalIgnoreCase))
            {
                return DayOfWeek.Saturday;
            }
            var message = string.Format(CultureInfo.InvariantCulture, "Unexpected weekday: {0}", weekday);
            throw new InvalidOperationException(message);
        }

        private static IList<string> ParseCommaDelimitedList(string paramList)
        {
            IList<string> list = new List<string>();
            // Walks every match in order with NextMatch until Success is false. Text that fits no
            // match is skipped and not reported.
            var commaDelimitedParamsMatch = Rfc5544Regex.GetCommaDelimitedParameterExpression.Match(paramList);
            while (commaDelimitedParamsMatch.Success)
            {
                var param = commaDelimitedParamsMatch.Result("${commaparam}");
                list.Add(param);
                commaDelimitedParamsMatch = commaDelimitedParamsMatch.NextMatch();
            }
            return list;
        }

        private static VeventRecurrenceType ParseRecurrenceType(string freqValue)
        {
            // Seven names are recognised, ignoring case. Any other captured name throws, and so
            // does no match at all; Parse then rejects every type except Weekly.
            var recurrenceType = Rfc5544Regex.GetRecurrenceTypeExpression.Match(freqValue);
            if (recurrenceType.Success)
            {
                var type = recurrenceType.Result("${type}");
                if (type.Equals("YEARLY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Yearly;
                }
                if (type.Equals("MONTHLY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Monthly;
                }
                if (type.Equals("WEEKLY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Weekly;
                }
                if (type.Equals("DAILY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Daily;
                }
                if (type.Equals("HOURLY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Hourly;
                }
                if (type.Equals("MINUTELY", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Minutely;
                }
                if (type.Equals("Secondly", StringComparison.OrdinalIgnoreCase))
                {
                    return VeventRecurrenceType.Secondly;
                }
                var message = string.Format(CultureInfo.InvariantCulture, "Unexpected recurrence type: {0}", type);
                throw new InvalidOperationException(message);
            }
            var description = string.Format(CultureInfo.InvariantCulture, "Unable to parse the recurrence type of RRULE:{0}.", freqValue);
            throw new InvalidOperationException(description);
        }
    }
}
