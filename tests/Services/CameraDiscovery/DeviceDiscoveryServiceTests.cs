/*
 * Runs device discovery against an mDNS responder inside a network namespace of its own,
 * collecting results from an unfiltered search and from an address-filtered search at the same
 * time. The filter is written to the settings repository before the service is resolved. Both
 * searches report through callbacks into concurrent queues, because the callbacks may run on other
 * threads.
 */
namespace Tests.Services.CameraDiscovery
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Core.Components.Settings;
    using global::Services.Components.CameraDiscovery;
    using global::Services.Components.DeviceConnection;

    using Tests.Core.Discovery;

    using Xunit;

    public class DeviceDiscoveryServiceTests
    {
        /// <summary>
        ///     The camera of the Bonjour responder, in a network namespace of the test's own: found
        ///     once by the unfiltered search, kept out by an address filter it does not match.
        /// </summary>
        [Fact]
        public void TheSearchReportsACameraOnceAndTheFilterKeepsItOut()
        {
            // Outside the namespace the test class is handed to RunInside and this run returns, so
            // the checks happen only inside.
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            using (new DiscoveryServiceTests.MdnsResponder())
            using (var container = Container.BuildWithoutSettings())
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                container.Resolve<IApplicationSettingsRepository>().WriteSetting("DiscoveryOptionsSetting", new DiscoveryOptionsSettings { Filter = "^192\\." });
                var service = container.Resolve<IDeviceDiscoveryService>();
                var found = new ConcurrentQueue<DeviceConnectionInfo>();
                var filtered = new ConcurrentQueue<DeviceConnectionInfo>();

                var search = service.GetDevicesUnfilteredAsync(found.Enqueue, cts.Token);
                var filteredSearch = service.GetDeviceAddressesAsync(filtered.Enqueue, cts.Token);
                Assert.True(SpinWait.SpinUntil(() => !found.IsEmpty, TimeSpan.FromSeconds(10)));
                // The extra second lets a repeated announcement arrive, so Assert.Single can catch
                // a camera reported twice.
                Thread.Sleep(1000);
                cts.Cancel();
                // The empty continuation absorbs the cancellation, so Wait returns once both
                // searches have ended.
                Task.WhenAll(search, filteredSearch).ContinueWith(t => { }).Wait();

                var camera = Assert.Single(found);
                Assert.Equal("00408CAB12CD", camera.SerialNumber);
                Assert.Equal("10.77.0.30", camera.Address);
                Assert.Equal(80, camera.Port);
                Assert.Empty(filtered);
                Assert.True(service.IsStaticNetworkInterfaceAvailable());
            }
        }
    }
}
