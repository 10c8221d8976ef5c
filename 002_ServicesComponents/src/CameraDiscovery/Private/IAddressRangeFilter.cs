namespace Services.Components.CameraDiscovery.Private
{
    /// <summary>
    /// Decides whether a discovered address appears in results.
    /// </summary>
    internal interface IAddressRangeFilter
    {
        /// <summary>
        /// Check if the address is allowed to be shown
        /// </summary>
        /// <param name="address">Client IP address (e.g. 192.168.0.90)</param>
        bool IsAllowed(string address);
    }
}
