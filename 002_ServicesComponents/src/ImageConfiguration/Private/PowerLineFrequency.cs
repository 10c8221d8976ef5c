/*
 * Maps a geo id to mains frequency by checking the 60 Hz set before the mixed set, so an id in
 * both counts as 60 Hz; any unlisted int defaults to AC50Hz.
 */
namespace Services.Components.ImageConfiguration.Private
{
    internal class PowerLineFrequency : IPowerLineFrequency
    {
        public RegionFrequency GetFrequency(int geoId)
        {
            if (RegionsWith60Hz.ContainsRegion(geoId))
            {
                return RegionFrequency.AC60Hz;
            }

            if (RegionsWith50And60Hz.ContainsRegion(geoId))
            {
                return RegionFrequency.AC50And60Hz;
            }

            return RegionFrequency.AC50Hz;
        }
    }
}
