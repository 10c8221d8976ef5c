/*
 * Collects name=value pairs in insertion order and joins them with "&" into a query string.
 * Integers use invariant culture. Names and values are inserted as given, with no escaping.
 */
namespace Services.Components.MediaStreaming.Private.Vapix
{
    using System.Collections.Generic;
    using System.Globalization;

    internal class UrlQueryParts
    {
        private readonly List<string> parts = new List<string>();

        public void Add(string parameter, string value)
        {
            this.parts.Add(
                string.Format(CultureInfo.InvariantCulture, "{0}={1}", parameter, value));
        }

        public void Add(string parameter, int value)
        {
            this.Add(parameter, value.ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return string.Join("&", this.parts);
        }
    }
}
