/*
 * Converts DateTime values to and from the RFC 5545 basic DATE-TIME text form, carrying UTC
 * through the trailing "Z" and treating everything else as floating local time.
 */
namespace Services.Components.RecordSchedule
{
    using System;
    using System.Globalization;

    /// <summary>
    /// DATE-TIME values in the basic form "yyyyMMddTHHmmss", a trailing "Z" marking UTC.
    /// </summary>
    public class Rfc5545DateTimeConverter : IRfc5545DateTimeConverter
    {
        private const string Format = "yyyyMMdd'T'HHmmss";

        public string BuildString(DateTime dateTime)
        {
            // A UTC value of 1970-01-01 08:30 gives "19700101T083000Z". Local and Unspecified
            // values both get no suffix, so they are written the same way.
            return dateTime.ToString(Format, CultureInfo.InvariantCulture) + (dateTime.Kind == DateTimeKind.Utc ? "Z" : string.Empty);
        }

        public DateTime Parse(string dateTime)
        {
            var text = (dateTime ?? string.Empty).Trim();
            // The "Z" is cut off before parsing because Format has no zone part. The check ignores
            // case, so "z" also marks UTC.
            var isUtc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            DateTime result;
            // A null input becomes an empty string here, which fails the exact parse and throws
            // below.
            if (!DateTime.TryParseExact(isUtc ? text.Substring(0, text.Length - 1) : text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                throw new Rfc5545ParseException(string.Format(CultureInfo.InvariantCulture, "Unable to read the DATE-TIME value {0}", dateTime));
            }

            // A value without "Z" comes back as Unspecified, so writing it again adds no suffix.
            return DateTime.SpecifyKind(result, isUtc ? DateTimeKind.Utc : DateTimeKind.Unspecified);
        }
    }
}
