/*
 * Holds the geo ids whose mains supply mixes 50 Hz and 60 Hz; PowerLineFrequency consults it only
 * after the 60 Hz set fails to match.
 */
using System.Collections.Generic;
using System.Linq;

namespace Services.Components.ImageConfiguration.Private
{
    internal static class RegionsWith50And60Hz
    {
        private static readonly IEnumerable<int> Regions = new HashSet<int>
        {
            122,
            333,
            318
        };

        public static bool ContainsRegion(int geoId)
        {
            return Regions.Contains(geoId);
        }
    }
}
