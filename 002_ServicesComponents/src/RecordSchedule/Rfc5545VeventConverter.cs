namespace Services.Components.RecordSchedule
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    using Telvonex.Core.Logging;

    /// <summary>
    /// Converter implementation for VEVENT text according to the RFC 5545 standard ( http://tools.ietf.org/html/rfc5545 ).
    /// </summary>
    public class Rfc5545VeventConverter : IRfc5545VeventConverter
    {
        private readonly IRfc5545DateTimeConverter dateTimeConverter;

        private readonly IRfc5544RecurrenceRuleConverter recurrenceRuleConverter;

        public Rfc5545VeventConverter(IRfc5545DateTimeConverter dateTimeConverter, IRfc5544RecurrenceRuleConverter recurrenceRuleConverter)
        {
            this.dateTimeConverter = dateTimeConverter;
            this.recurrenceRuleConverter = recurrenceRuleConverter;
        }

        /// <summary>
        /// Convert the given vevent to text form.
        /// </summary>
        /// <param name="vevent">The vevent.</param>
        /// <returns>The vevent in text form.</returns>
        public string BuildString(Vevent vevent)
        {
            // Produces three CRLF-separated lines, DTSTART, DTEND and RRULE, with no trailing CRLF
            // after RRULE.
            var vcalendarText = new StringBuilder();

            vcalendarText.Append("DTSTART:");
            vcalendarText.Append(this.dateTimeConverter.BuildString(vevent.StartTime));
            vcalendarText.Append("\r\n");

            vcalendarText.Append("DTEND:");
            vcalendarText.Append(this.dateTimeConverter.BuildString(vevent.EndTime));
            vcalendarText.Append("\r\n");

            vcalendarText.Append("RRULE:");
            vcalendarText.Append(this.recurrenceRuleConverter.BuildString(vevent.Recurrence));
            return vcalendarText.ToString();
        }

        /// <summary>
        /// Parse a vevent from its RFC5545 text form.
        /// </summary>
        /// <param name="vevent">The vevent.</param>
        /// <returns>The an instance of the vevent.</returns>
        /// <exception cref="Rfc5545ParseException">Any error was encountered while parsing.</exception>
        public Vevent Parse(string vevent)
        {
            // Each field is optional while scanning, and its absence is detected after all three
            // searches.
            DateTime? startTime = null;
            DateTime? endTime = null;
            VeventWeeklyRecurrence recurrence = null;

            Match dtstartMatch = Rfc5544Regex.GetDtstartExpression.Match(vevent);
            if (dtstartMatch.Success)
            {
                // Exceptions thrown by the date-time or rule converters propagate unchanged rather
                // than being wrapped here.
                startTime = this.dateTimeConverter.Parse(dtstartMatch.Result("${dtstart}"));
            }

            Match dtendMatch = Rfc5544Regex.GetDtendExpression.Match(vevent);
            if (dtendMatch.Success)
            {
                endTime = this.dateTimeConverter.Parse(dtendMatch.Result("${dtend}"));
            }

            Match rruleMatch = Rfc5544Regex.GetRruleExpression.Match(vevent);
            if (rruleMatch.Success)
            {
                recurrence = this.recurrenceRuleConverter.Parse(rruleMatch.Result("${rrule}"));
            }

            // All three fields are required; a partial event is rejected with the full input in
            // the message.
            if (startTime == null || endTime == null || recurrence == null)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Unable to read the DTSTART, DTEND and RRULE parameters from {0}", vevent);
                throw new Rfc5545ParseException(message);
            }

            return new Vevent(startTime.Value, endTime.Value, recurrence);
        }

        /// <summary>
        /// Try to parse a vevent form the given RFC5545 formated string.
        /// Will log any parsing errors.
        /// </summary>
        /// <param name="rfc5545Vevent">The string holding the vevent in RFC5545 formatting.</param>
        /// <returns>An instance of the vevent on success or null otherwise.</returns>
        public Vevent TryParse(string rfc5545Vevent)
        {
            // Only Rfc5545ParseException is turned into null; other exceptions still escape to the
            // caller.
            Vevent vevent = null;

            try
            {
                vevent = this.Parse(rfc5545Vevent);
            }
            catch (Rfc5545ParseException parseException)
            {
                Log.Warn("Failed to parse {0} string: {1}", rfc5545Vevent, parseException);
            }

            return vevent;
        }
    }
}
