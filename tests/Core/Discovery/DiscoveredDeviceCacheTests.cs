/*
 * Checks the discovered-device cache against a clock the test moves by hand. The cache receives
 * that clock as its ITimeSource when it is resolved. AddOrUpdate reports in Item2 whether an entry
 * was new or changed, and GetDevices(since) lists devices by the time they were seen. Entries that
 * grow old fall out of the cache.
 */
namespace Tests.Core.Discovery
{
    using System;
    using System.Linq;
    using System.Net;

    using Autofac;

    using global::Core.Components.Discovery;

    using Xunit;

    public class DiscoveredDeviceCacheTests
    {
        [Fact]
        public void TheCacheAddsUpdatesAndDropsDevicesBySerialAndAge()
        {
            var clock = new Clock();
            using (var container = Container.Build())
            {
                // The TypedParameter puts this clock in place of the container's time source, so
                // the cache's times follow clock.Now.
                var cache = container.Resolve<IDiscoveredDeviceCache>(new TypedParameter(typeof(ITimeSource), clock));
                var door = Device("10.0.0.5", "00408CAB12CD");
                var start = clock.Now;

                Assert.True(cache.AddOrUpdate(door).Item2);
                // A repeat report with the same serial and address changes nothing (false). A new
                // address for that serial counts as a change (true) and replaces the entry rather
                // than adding one, as the two-item list below shows.
                Assert.False(cache.AddOrUpdate(Device("10.0.0.5", "00408CAB12CD")).Item2);
                Assert.True(cache.AddOrUpdate(Device("10.0.0.6", "00408CAB12CD")).Item2);
                clock.Now += TimeSpan.FromMinutes(3);
                cache.AddOrUpdate(Device("10.0.0.7", "00408CAB0001"));
                // At start+3 min the list since start holds the moved door, seen at start, and the
                // new camera. Only the camera was seen at or after the current time.
                Assert.Equal(new[] { "10.0.0.6:80", "10.0.0.7:80" }, cache.GetDevices(start).Select(d => d.Address.ToString()));
                Assert.Single(cache.GetDevices(clock.Now));

                // At start+7 min the door, last seen 7 minutes ago, is gone even from the list
                // since start, while the camera seen 4 minutes ago stays; so the cache drops
                // entries whose age lies somewhere between those two.
                clock.Now += TimeSpan.FromMinutes(4);
                Assert.Equal("00408CAB0001", Assert.Single(cache.GetDevices(start)).SerialNumber);
                cache.Clear();
                Assert.Empty(cache.GetDevices(DateTime.MinValue));
            }
        }

        private static DiscoveredDevice Device(string address, string serial)
        {
            return new DiscoveredDevice(new IPEndPoint(IPAddress.Parse(address), 80), serial, IPAddress.Parse("10.0.0.1"));
        }

        /// <summary>A clock the test moves on.</summary>
        private sealed class Clock : System.TimeSource, ITimeSource
        {
            public DateTime Now { get; set; } = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

            public new DateTime GetUtcTime()
            {
                return this.Now;
            }
        }
    }
}
