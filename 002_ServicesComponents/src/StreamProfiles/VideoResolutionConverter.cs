namespace Services.Components.StreamProfiles
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Reads the resolutions a camera writes: "WxH", or a name such as "4CIF" (PAL sizes, whose
    /// pixels are not square, so they take the sensor's aspect ratio).
    /// </summary>
    public static class VideoResolutionConverter
    {
        private static readonly Dictionary<string, Tuple<int, int>> NamedResolutions = new Dictionary<string, Tuple<int, int>>(StringComparer.OrdinalIgnoreCase)
        {
            { "QCIF", Tuple.Create(176, 144) },
            { "CIF", Tuple.Create(352, 288) },
            { "2CIF", Tuple.Create(704, 288) },
            { "4CIF", Tuple.Create(704, 576) },
            { "D1", Tuple.Create(720, 576) }
        };

        /// <summary>
        /// Gives the resolution; an empty text gives <see cref="Resolution.UnknownResolution" />
        /// and an unknown name a <see cref="NamedUnknownResolution" />.
        /// </summary>
        public static Resolution ParseResolution(string resolution, AspectRatio nativeAspectRatio)
        {
            if (string.IsNullOrWhiteSpace(resolution))
            {
                return Resolution.UnknownResolution;
            }

            var text = resolution.Trim();
            Tuple<int, int> size;
            if (NamedResolutions.TryGetValue(text, out size))
            {
                return new NamedResolution(size.Item1, size.Item2, text, nativeAspectRatio);
            }

            var parts = text.Split('x');
            int width, height;
            if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out width) && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out height))
            {
                return new Resolution(width, height);
            }

            return new NamedUnknownResolution(text);
        }
    }
}
