namespace Core.Components.SsdpDiscovery
{
    /// <summary>
    ///     What an SSDP search asks for.
    /// </summary>
    public enum SearchOption
    {
        /// <summary>All root devices on the network.</summary>
        HostDevices,

        /// <summary>Only devices that offer the Telvonex basic service.</summary>
        TelvonexDevices
    }
}
