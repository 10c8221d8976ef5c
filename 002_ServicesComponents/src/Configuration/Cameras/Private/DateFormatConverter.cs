/*
 * Translates date formats between the YYYY/MM/DD token style and percent codes by plain substring
 * replacement, using one shared table in both directions.
 */
namespace Services.Components.Configuration.Cameras.Private
{
    using System;

    internal class DateFormatConverter : IDateFormatConverter
    {
        private static readonly Tuple<string, string>[] DateFormatReplacements =
        {
            new Tuple<string, string>("YYYY", "%Y"),
            new Tuple<string, string>("MM", "%m"),
            new Tuple<string, string>("DD", "%d")
        };

        /// <summary>
        /// Replacement is case-sensitive, so "YYYY-MM-DD" becomes "%Y-%m-%d" while "yyyy" stays
        /// unchanged, and any other text passes through as is.
        /// </summary>
        public string ToCameraFormat(string dateFormat)
        {
            foreach (var replacement in DateFormatReplacements)
            {
                dateFormat = dateFormat.Replace(replacement.Item1, replacement.Item2);
            }

            return dateFormat;
        }

        /// <summary>
        /// Reverses the same table, so "%d.%m.%Y" becomes "DD.MM.YYYY".
        /// </summary>
        public string FromCameraFormat(string dateFormat)
        {
            foreach (var replacement in DateFormatReplacements)
            {
                dateFormat = dateFormat.Replace(replacement.Item2, replacement.Item1);
            }

            return dateFormat;
        }
    }
}
