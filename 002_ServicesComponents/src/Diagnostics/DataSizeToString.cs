/*
 * Turns byte counts into short invariant-culture strings such as "1.50 KB". The integer overloads
 * check the sign and pass to the ulong overload. That overload picks the largest binary unit
 * (1024-based) that fits, and GetFractionString sets the decimal places from the scaled value.
 */
namespace Services.Components.Diagnostics
{
    using System.Globalization;
    using Telvonex.Core.Contracts;

    public static class DataSizeToString
    {
        /// <summary>
        /// Callers with signed sizes use this overload: the value is checked with
        /// Parameter.Requires before the cast, because a negative long cast to ulong would become a
        /// huge size.
        /// </summary>
        public static string FromBytes(long size)
        {
            Parameter.Requires(size >= 0, "The size must not be negative.");
            return FromBytes((ulong)size);
        }

        public static string FromBytes(int size)
        {
            Parameter.Requires(size >= 0, "The size must not be negative.");
            return FromBytes((ulong)size);
        }

        /// <summary>
        /// The size is tested against the largest unit first. For example, 1536 fails the TB, GB
        /// and MB tests, gives 1536 / 1024 = 1.5 and prints "1.50 KB". Anything under 1024 is
        /// printed as a whole number of bytes.
        /// </summary>
        public static string FromBytes(ulong size)
        {
            const double divisorTerabytes = (double)(1024L * 1024 * 1024 * 1024);
            const double divisorGigabytes = (double)(1024L * 1024 * 1024);
            const double divisorMegabytes = 1024.0 * 1024;
            const double divisorKilobytes = 1024.0;

            if (size >= divisorTerabytes)
            {
                var sizeTB = size / divisorTerabytes;
                return string.Format(CultureInfo.InvariantCulture, "{0} TB", GetFractionString(sizeTB));
            }

            if (size >= divisorGigabytes)
            {
                var sizeGB = size / divisorGigabytes;
                return string.Format(CultureInfo.InvariantCulture, "{0} GB", GetFractionString(sizeGB));
            }

            if (size >= divisorMegabytes)
            {
                var sizeMB = size / divisorMegabytes;
                return string.Format(CultureInfo.InvariantCulture, "{0} MB", GetFractionString(sizeMB));
            }

            if (size >= divisorKilobytes)
            {
                var sizeKB = size / divisorKilobytes;
                return string.Format(CultureInfo.InvariantCulture, "{0} KB", GetFractionString(sizeKB));
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} B", size);
        }

        private static string GetFractionString(double d)
        {
            return d.ToString(GetFractionFormatString(d), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Precision drops as the number grows so results stay about three significant digits:
        /// 150.0 gives "150", 15.25 gives "15.3", and 1.5 gives "1.50".
        /// </summary>
        private static string GetFractionFormatString(double d)
        {
            if (d >= 100)
            {
                return "F0";
            }

            if (d >= 10)
            {
                return "F1";
            }

            return "F2";
        }
    }
}
