namespace Services.Components.OS
{
    /// <summary>
    ///     The region the computer is set to.
    /// </summary>
    public interface ILocationService
    {
        /// <summary>Gets the region as a Windows geographical location id (GeoID).</summary>
        int GetCurrentLocation();
    }
}
