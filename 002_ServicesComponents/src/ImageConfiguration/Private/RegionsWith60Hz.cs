/*
 * Holds the geo ids that PowerLineFrequency maps to 60 Hz mains; ContainsRegion is a plain
 * membership test on an int.
 */
using System.Collections.Generic;
using System.Linq;

namespace Services.Components.ImageConfiguration.Private
{
    internal static class RegionsWith60Hz
    {
        /// <summary>
        /// Typed as IEnumerable but built as a HashSet, so Enumerable.Contains uses the set's own
        /// lookup rather than a scan, and a repeated id would be stored once.
        /// </summary>
        private static readonly IEnumerable<int> Regions = new HashSet<int>
        {
            10,
            300,
            2,
            302,
            22,
            24,
            20,
            32,
            39,
            307,
            51,
            54,
            56,
            65,
            66,
            72,
            322,
            99,
            101,
            103,
            106,
            166,
            80,
            332,
            182,
            131,
            192,
            187,
            201,
            202,
            205,
            134,
            207,
            181,
            237,
            225,
            244,
            249,
            252,
            351
        };

        public static bool ContainsRegion(int geoId)
        {
            return Regions.Contains(geoId);
        }
    }
}
