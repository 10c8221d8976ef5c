/*
 * Holds the patterns that pick stream profile ids out of a parameter listing, one line at a time.
 */
using System.Text.RegularExpressions;

namespace Services.Components.StreamProfiles.Private
{
    internal static class VapixResponseRegex
    {
        /// <summary>
        /// Multiline lets $ match at each line end. The id group stops at '=' or '.', so
        /// "StreamProfile.P1.Name" captures P1, while the default pattern needs ".Default.Name"
        /// after the id.
        /// </summary>
        internal const string StreamProfileNamesRegResponsePattern = @"StreamProfile.(?<id>[^=\.]*).Name$";
        internal const string StreamProfileDefaultNamesRegResponsePattern = @"StreamProfile.(?<id>[^=\.]*).Default.Name$";
        /// <summary>
        /// Substitution text that yields the captured id, for use with Regex.Replace or
        /// Match.Result.
        /// </summary>
        internal const string IdMatchPattern = @"${id}";
        internal static readonly RegexOptions RegexOptions = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant;
        internal static readonly Regex ListStreamProfilesResponseExp = new Regex(StreamProfileNamesRegResponsePattern, RegexOptions);
        internal static readonly Regex ListStreamProfilesDefaultNameResponseExp = new Regex(StreamProfileDefaultNamesRegResponsePattern, RegexOptions);

    }
}
