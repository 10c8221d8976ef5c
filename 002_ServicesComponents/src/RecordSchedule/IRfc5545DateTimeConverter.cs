namespace Services.Components.RecordSchedule
{
    using System;

    /// <summary>
    ///     Writes and reads RFC 5545 DATE-TIME values.
    /// </summary>
    public interface IRfc5545DateTimeConverter
    {
        /// <summary>Writes the time as a floating local time, e.g. "19700101T083000".</summary>
        string BuildString(DateTime dateTime);

        /// <summary>Reads a DATE-TIME value; a malformed one throws <see cref="Rfc5545ParseException" />.</summary>
        DateTime Parse(string dateTime);
    }
}
