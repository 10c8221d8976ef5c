using System.Collections.Generic;
using System.Linq;
using Services.Components.StreamProfiles;

namespace Services.Components.CameraCapabilities
{
    /// <summary>
    /// Static class that is used to filter a collection of resolutions in accordance with the following rules:
    ///     1. Remove all resolutions that do not have the same aspect ratio as the rest.
    ///     2. Make sure that the collection has high and low resolutions.
    /// </summary>
    internal static class ResolutionFilter
    {
        public static IEnumerable<Resolution> FilterResolutions(IEnumerable<Resolution> resolutions)
        {
            // Unknown resolutions are dropped during grouping, so they never reach either result.
            var groupedResolutions = GroupByAspectRatio(resolutions);
            var filteredResolutions = GetAllUsableResolutions(groupedResolutions).ToList();
            // When no group of two or more contains a low resolution, every group of two or more
            // is returned instead; with only single-member groups the result is empty.
            return filteredResolutions.Any() ? filteredResolutions : GetFallbackResolutions(groupedResolutions);
        }

        public static IEnumerable<Resolution> FilterLowResolutions(IEnumerable<Resolution> resolutions)
        {
            return resolutions.Where(resolution => resolution.IsLow).ToList();
        }

        public static IEnumerable<Resolution> FilterHighResolutions(IEnumerable<Resolution> resolutions)
        {
            return resolutions.Where(resolution => resolution.IsHigh).ToList();
        }

        /// <summary>
        /// Given a collection of resolutions the resolutions are grouped by their aspect ratio.
        /// </summary>
        /// <param name="resolutions">The resolutions to group.</param>
        /// <returns>A dictionary with each key representing a unique aspect ratio.</returns>
        private static Dictionary<float, IEnumerable<Resolution>> GroupByAspectRatio(IEnumerable<Resolution> resolutions)
        {
            return resolutions
                .Where(resolution => resolution != Resolution.UnknownResolution)
                .GroupBy(resolution => (resolution.Width / (float)resolution.Height))
                .ToDictionary(group => group.Key, group => group.Select(resolution => resolution));
        }

        /// <summary>
        /// Given a collection of resolutions grouped by their aspect ratio the method returns all resolutions that can be used
        /// by the camera. A resolution can only be used in the application if it and its siblings, resolutions with the
        /// same aspect ratio, contain at least one low resolution.
        /// </summary>
        /// <param name="groupedResolutions">The resolutions to filter. The resolutions must be grouped by aspect ratio.</param>
        /// <returns>A collection of resolutions that matches the criteria.</returns>
        private static IEnumerable<Resolution> GetAllUsableResolutions(
            Dictionary<float, IEnumerable<Resolution>> groupedResolutions )
        {
            var usableResolutions = new List<Resolution>();

            foreach (var keyValuePair in groupedResolutions)
            {
                var resolutions = keyValuePair.Value;
                // A lone resolution is never usable, even if it is low; for example 640x480 alone
                // in the 4:3 group is discarded.
                if (resolutions.Count() < 2 || !HasLowResolution(resolutions))
                {
                    continue;
                }

                usableResolutions.AddRange(resolutions);
            }

            return usableResolutions;
        }

        /// <summary>
        /// Returns a collection of resolutions that contains sibling resolutions, that is: resolutions with the same
        /// aspect ratio. This collection will be returned if no low resolution has been found by the
        /// GetAllUsableResolutions method.
        /// </summary>
        /// <param name="groupedResolutions">The resolutions to extract the sibling resolutions from. The resolutions have to
        ///     be grouped by aspect ratio.</param>
        /// <returns>A collection of resolutions that can be used as a fallback.</returns>
        private static IEnumerable<Resolution> GetFallbackResolutions(
            Dictionary<float, IEnumerable<Resolution>> groupedResolutions )
        {
            var fallbackResolutions = new List<Resolution>();

            foreach (var keyValuePair in groupedResolutions)
            {
                var resolutions = keyValuePair.Value;
                if (resolutions.Count() < 2)
                {
                    continue;
                }

                fallbackResolutions.AddRange(resolutions);
            }

            return fallbackResolutions;
        }

        private static bool HasLowResolution(IEnumerable<Resolution> resolutions)
        {
            return resolutions.Any(resolution => resolution.IsLow);
        }
    }
}
