namespace Services.Components.ImageConfiguration
{
    using Services.Components.ImageConfiguration.Private;

    /// <summary>
    ///     The members of <see cref="PowerLineFrequency" />.
    /// </summary>
    public interface IPowerLineFrequency
    {
        /// <summary>
        /// The 60 Hz list is checked before the mixed list, and any region in neither, including
        /// unknown ids, is treated as 50 Hz.
        /// </summary>
        RegionFrequency GetFrequency(int geoId);
    }
}
