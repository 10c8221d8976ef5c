namespace Core.Components.Discovery
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Holds the discovered devices, one per serial number, until they grow older than
    ///     <see cref="MaximumCacheAge" />.
    /// </summary>
    public interface IDiscoveredDeviceCache
    {
        /// <summary>How long an entry is kept after it was last added or updated.</summary>
        TimeSpan MaximumCacheAge { get; }

        /// <summary>Adds or updates the device; gives the cached device and whether it is new or changed.</summary>
        Tuple<DiscoveredDevice, bool> AddOrUpdate(DiscoveredDevice device);

        /// <summary>Gives the devices added or updated at or after the given UTC time.</summary>
        IList<DiscoveredDevice> GetDevices(DateTime maxAge);

        /// <summary>Drops all entries.</summary>
        void Clear();
    }
}
