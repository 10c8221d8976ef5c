/*
 * Keeps the latest version of each discovered device, keyed by serial number, together with the
 * time it was last seen. Every public call takes one lock. AddOrUpdate and GetDevices first run an
 * age-based sweep that drops entries not refreshed within the maximum cache age; the sweep runs at
 * most once per that age. AddOrUpdate reports whether the device is new or changed, and GetDevices
 * filters the remaining entries by a cutoff time the caller gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;

namespace Core.Components.Discovery
{
    internal class DiscoveredDeviceCache : IDiscoveredDeviceCache
    {
        private class CachedDevice
        {
            public DateTime Timestamp { get; set; }

            public DiscoveredDevice Device { get; set; }
        }

        private readonly TimeSpan maxCacheAge = TimeSpan.FromMinutes(5);

        private readonly ITimeSource timeSource;
        /// <summary>
        /// MinValue makes the sweep run on the first call.
        /// </summary>
        private DateTime lastDiscard = DateTime.MinValue;
        private readonly object syncRoot = new object();

        private List<CachedDevice> devices = new List<CachedDevice>();

        public DiscoveredDeviceCache(ITimeSource timeSource)
        {
            Parameter.RequiresNotNull(timeSource, nameof(timeSource));
            this.timeSource = timeSource;
        }

        public DiscoveredDeviceCache(ITimeSource timeSource, TimeSpan maxCacheAge)
        {
            Parameter.RequiresNotNull(timeSource, nameof(timeSource));
            this.timeSource = timeSource;
            this.maxCacheAge = maxCacheAge;
        }

        public TimeSpan MaximumCacheAge => maxCacheAge;

        public Tuple<DiscoveredDevice, bool> AddOrUpdate(DiscoveredDevice device)
        {
            lock (syncRoot)
            {
                DiscardOldDevices();
                // Devices are matched only by serial number, so a changed address or other field
                // for the same serial updates the entry instead of adding a new one.
                var cachedDevice = devices.FirstOrDefault(e => e.Device.SerialNumber == device.SerialNumber);

                if (cachedDevice == null)
                {
                    devices.Add(new CachedDevice { Device = device, Timestamp = timeSource.GetUtcTime() });
                    return new Tuple<DiscoveredDevice, bool>(device, true);
                }

                var hasUpdated = UpdateCached(cachedDevice, device);
                // Returns the cached instance: the passed device when it differed, or the earlier
                // instance when the two were equal.
                return new Tuple<DiscoveredDevice, bool>(cachedDevice.Device, hasUpdated);
            }
        }

        public IList<DiscoveredDevice> GetDevices(DateTime maxAge)
        {
            lock (syncRoot)
            {
                DiscardOldDevices();
                // The argument is a point in time, not a duration; only entries last seen at or
                // after it are returned.
                var devices = this.devices.Where(device => device.Timestamp >= maxAge).Select(device => device.Device);

                return devices.ToList();
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                devices = new List<CachedDevice>();
            }
        }

        bool UpdateCached(CachedDevice cachedDevice, DiscoveredDevice device)
        {
            // The timestamp is refreshed even when the device is unchanged, so a device that keeps
            // being seen is not swept.
            cachedDevice.Timestamp = timeSource.GetUtcTime();

            if (!cachedDevice.Device.Equals(device))
            {
                cachedDevice.Device = device;
                return true;
            }
            return false;
        }

        void DiscardOldDevices()
        {
            if (lastDiscard + maxCacheAge <= timeSource.GetUtcTime())
            {
                var limit = timeSource.GetUtcTime() - maxCacheAge;
                devices = devices.Where(e => e.Timestamp > limit).ToList();
                lastDiscard = timeSource.GetUtcTime();
            }
        }
    }
}
