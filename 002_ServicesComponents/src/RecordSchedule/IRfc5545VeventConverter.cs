namespace Services.Components.RecordSchedule
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The members of <see cref="Rfc5545VeventConverter" />.
    /// </summary>
    public interface IRfc5545VeventConverter
    {
        /// <summary>
        /// Convert the given vevent to text form.
        /// </summary>
        /// <param name="vevent">The vevent.</param>
        /// <returns>The vevent in text form.</returns>
        string BuildString(Vevent vevent);

        /// <summary>
        /// Parse a vevent from its RFC5545 text form.
        /// </summary>
        /// <param name="vevent">The vevent.</param>
        /// <returns>The an instance of the vevent.</returns>
        /// <exception cref="Rfc5545ParseException">Any error was encountered while parsing.</exception>
        Vevent Parse(string vevent);

        /// <summary>
        /// Try to parse a vevent form the given RFC5545 formated string.
        /// Will log any parsing errors.
        /// </summary>
        /// <param name="rfc5545Vevent">The string holding the vevent in RFC5545 formatting.</param>
        /// <returns>An instance of the vevent on success or null otherwise.</returns>
        Vevent TryParse(string rfc5545Vevent);
    }
}
