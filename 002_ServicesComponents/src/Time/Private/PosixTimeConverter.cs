/*
 * Builds a POSIX TZ-style string from a TimeZoneInfo for a given moment. The string holds a fixed
 * zone name, the standard offset with its sign flipped, and the same name again. When an
 * adjustment rule covers that moment, a daylight offset and comma-separated start and end
 * transitions follow. Only the first matching rule is used. HasCorrectId checks, ignoring case,
 * whether a string begins with that same fixed name.
 */
namespace Services.Components.Time.Private
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Telvonex.Core.Contracts;

    /// <summary>
    /// A utility class for converting between POSIX time zone strings and time zone info objects.
    /// </summary>
    internal class PosixTimeConverter : IPosixTimeConverter
    {
        private const string Id = "ACC";

        public string CreatePosixString(TimeZoneInfo timeZoneInfo, DateTime time)
        {
            Parameter.RequiresNotNull(timeZoneInfo, "timeZoneInfo");

            var posix = Id;
            // POSIX counts zones west of UTC as positive, so a zone at UTC+01:00 is written with
            // TimeSpan's default format as -01:00:00.
            posix += -timeZoneInfo.BaseUtcOffset; // reverse sign
            posix += Id;

            posix += GetDstOffset(timeZoneInfo, time);

            posix += ConvertToPosixDstString(timeZoneInfo, time);

            return posix;
        }

        public bool HasCorrectId(string posixValue)
        {
            Parameter.RequiresNotNull(posixValue, "posixValue");

            return posixValue.StartsWith(Id, StringComparison.OrdinalIgnoreCase);
        }

        private static IList<TimeZoneInfo.AdjustmentRule> GetActiveDstRules(TimeZoneInfo timeZoneInfo, DateTime dateTime)
        {
            // Both bounds are exclusive, so a time exactly on a rule's DateStart or DateEnd
            // matches no rule and the result has no daylight part.
            return timeZoneInfo.GetAdjustmentRules().Where(
                    rule => dateTime > rule.DateStart && dateTime < rule.DateEnd)
                               .ToList();
        }

        private static string GetDstOffset(TimeZoneInfo timeZoneInfo, DateTime time)
        {
            var dstRule = GetActiveDstRules(timeZoneInfo, time);
            if (!dstRule.Any())
            {
                return string.Empty;
            }

            var rule = dstRule.First();
            // The daylight offset is also sign-reversed: for UTC+01:00 with a one-hour delta,
            // -01:00 minus 01:00 gives -02:00:00.
            return (-timeZoneInfo.BaseUtcOffset - rule.DaylightDelta).ToString();
        }

        private static string ConvertToPosixDstString(TimeZoneInfo settings, DateTime time)
        {
            var posix = string.Empty;
            var dstRules = GetActiveDstRules(settings, time);
            if (dstRules.Any())
            {
                var rule = dstRules.First();

                posix = ",";
                posix += ConvertToTzFormat(rule.DaylightTransitionStart, time);
                posix += ",";
                posix += ConvertToTzFormat(rule.DaylightTransitionEnd, time);
            }

            return posix;
        }

        private static string ConvertToTzFormat(TimeZoneInfo.TransitionTime transition, DateTime time)
        {
            if (transition.IsFixedDateRule)
            {
                // Fixed-date transitions use the zero-based day-of-year form n/time, counted in
                // the year of the given time, so leap years shift later dates: 1 March gives 59 in
                // 2023 and 60 in 2024.
                return string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0}/{1}", 
                    new DateTime(time.Year, transition.Month, transition.Day).DayOfYear - 1, 
                    transition.TimeOfDay.ToString(@"HH:mm:ss", CultureInfo.InvariantCulture));
            }

            // Floating transitions use Mm.w.d/time, where week 5 means the last such weekday and
            // the DayOfWeek cast makes Sunday 0; the last Sunday of March at 02:00 becomes
            // M3.5.0/02:00:00.
            return string.Format(
                CultureInfo.InvariantCulture, 
                "M{0}.{1}.{2}/{3}", 
                transition.Month, 
                transition.Week, 
                (int)transition.DayOfWeek,
                transition.TimeOfDay.ToString(@"HH:mm:ss", CultureInfo.InvariantCulture));
        }
    }
}
