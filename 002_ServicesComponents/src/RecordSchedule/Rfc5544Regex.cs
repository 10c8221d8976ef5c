namespace Services.Components.RecordSchedule
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// The expressions that find the parts of an RFC 5545 event and its recurrence rule; each
    /// captures its value in the named group the converters read.
    /// </summary>
    public static class Rfc5544Regex
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>Gets FREQ and everything after it in the rule (group "freq").</summary>
        public static Regex GetFrequencyExpression { get; } = new Regex(@"FREQ=(?<freq>[^\r\n]*)", Options);

        /// <summary>Gets the INTERVAL value (group "interval").</summary>
        public static Regex GetIntervalExpression { get; } = new Regex(@"INTERVAL=(?<interval>[^;\r\n]*)", Options);

        /// <summary>Gets the BYDAY list (group "byday").</summary>
        public static Regex GetBydayExpression { get; } = new Regex(@"BYDAY=(?<byday>[^;\r\n]*)", Options);

        /// <summary>Gets each item of a comma separated list (group "commaparam").</summary>
        public static Regex GetCommaDelimitedParameterExpression { get; } = new Regex(@"(?<commaparam>[^,\s]+)", Options);

        /// <summary>Gets the frequency name at the start of the FREQ value (group "type").</summary>
        public static Regex GetRecurrenceTypeExpression { get; } = new Regex(@"^(?<type>[A-Za-z]+)", Options);

        /// <summary>Gets the DTSTART value (group "dtstart").</summary>
        public static Regex GetDtstartExpression { get; } = new Regex(@"DTSTART(;[^:\r\n]*)?:(?<dtstart>[^\r\n]+)", Options);

        /// <summary>Gets the DTEND value (group "dtend").</summary>
        public static Regex GetDtendExpression { get; } = new Regex(@"DTEND(;[^:\r\n]*)?:(?<dtend>[^\r\n]+)", Options);

        /// <summary>Gets the RRULE value (group "rrule").</summary>
        public static Regex GetRruleExpression { get; } = new Regex(@"RRULE:(?<rrule>[^\r\n]+)", Options);
    }
}
