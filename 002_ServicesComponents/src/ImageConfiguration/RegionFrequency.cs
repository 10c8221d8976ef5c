namespace Services.Components.ImageConfiguration
{
    /// <summary>
    /// The mains frequency of a region.
    /// </summary>
    public enum RegionFrequency
    {
        AC50Hz,
        AC60Hz,
        AC50And60Hz
    }
}
