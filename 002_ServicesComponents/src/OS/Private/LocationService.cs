namespace Services.Components.OS.Private
{
    using System.Globalization;

    using Telvonex.Core.Logging;

    /// <summary>
    /// The computer's region as the GeoID that RegionInfo gives for the current culture's region.
    /// </summary>
    internal class LocationService : ILocationService
    {
        public int GetCurrentLocation()
        {
            var region = RegionInfo.CurrentRegion;
            Log.Info("Current region: {0}, GeoID {1}", region.Name, region.GeoId);
            return region.GeoId;
        }
    }
}
