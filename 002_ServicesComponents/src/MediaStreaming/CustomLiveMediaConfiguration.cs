/*
 * Holds the query parameters for a live media stream URL. They are built either from arbitrary
 * key/value pairs or from a resolution and frame rate. Each request gets a fresh copy with four
 * fixed entries set to "0".
 */
namespace Services.Components.MediaStreaming
{
    using System.Collections.Generic;
    using System.Globalization;

    using Telvonex.Core.Contracts;

    using Services.Components.StreamProfiles;

    public class CustomLiveMediaConfiguration : ILiveMediaConfiguration
    {
        private readonly IDictionary<string, string> queryParameters;

        public CustomLiveMediaConfiguration(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            Parameter.RequiresNotNull(parameters);

            this.queryParameters = new Dictionary<string, string>();
            foreach (var parameter in parameters)
            {
                // Dictionary.Add throws on a duplicate key, so the input pairs must have unique
                // keys.
                this.queryParameters.Add(parameter.Key, parameter.Value);
            }
        }

        public CustomLiveMediaConfiguration(Resolution resolution, int frameRate)
        {
            Parameter.RequiresNotNull(resolution);
            Parameter.Requires(frameRate >= 0);

            // The frame rate is formatted with invariant culture so it is plain digits whatever
            // the current culture.
            this.queryParameters = new Dictionary<string, string>
                                       {
                                           { "resolution", resolution.ToString() }, 
                                           { "fps", frameRate.ToString(CultureInfo.InvariantCulture) }, 
                                       };
        }

        public IDictionary<string, string> GetUrlStreamParameters()
        {
            // A new dictionary on every call keeps callers from changing the stored parameters.
            var parameters = new Dictionary<string, string>();
            foreach (var parameter in this.queryParameters)
            {
                parameters.Add(parameter.Key, parameter.Value);
            }

            // The four fixed entries use Add, so a stored parameter already named clock, date,
            // text or overlayimage makes this call throw ArgumentException.
            parameters.Add("clock", "0");
            parameters.Add("date", "0");
            parameters.Add("text", "0");
            parameters.Add("overlayimage", "0");

            return parameters;
        }
    }
}
