/*
 * Tests how device connections are derived and checked. The current site's saved cameras are
 * turned into connections, and device reachability is checked against a simulated camera.
 * Connection infos are kept per serial number and converted to remote addresses.
 */
namespace Tests.Services.DeviceConnection
{
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.DeviceConnection;
    using global::Services.Components.Sites;

    using Telvonex.Vapix;

    using Xunit;

    public class DeviceConnectivityServiceTests
    {
        [Fact]
        public void TheSavedCamerasGiveOneLocalConnectionPerSerial()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var siteService = container.Resolve<ISiteService>();
                // A new site is created and made current before cameras are added to the camera
                // list.
                siteService.CurrentSite = siteService.AddNewSite("Harbour");
                // The two views share one address, port and serial and differ only in their last
                // argument, so they give a single connection.
                container.Resolve<ICameraListSettingService>().AddRange(new[]
                {
                    new StoredCamera(CameraId.NewId(), "View 1", "127.0.0.1", 8181, "ACCC81", 0),
                    new StoredCamera(CameraId.NewId(), "View 2", "127.0.0.1", 8181, "ACCC81", 1)
                });

                var connection = Assert.Single(container.Resolve<IDeviceConnectionService>().GetConnections(CancellationToken.None));
                Assert.True(connection.IsLocalConnection);
                Assert.Equal(8181, connection.DeviceConnectionInfoTask.Result.Port);
            }
        }

        [Fact]
        public void OnlyTheExpectedCameraCountsAsReachable()
        {
            SimulatedCameras.Add("127.0.0.1", 8181, "ACCC81", "P1448", "secret");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IDeviceConnectivityService>();
                var none = new NetworkCredential();
                // The serial is given in lower case and still matches the simulated camera, so the
                // serial comparison ignores case.
                Assert.True(service.TryContactDeviceAsync(new DeviceConnectionInfo("accc81", "127.0.0.1", 8181), none, CancellationToken.None).Result);
                // The address and port are right but the serial is different, so the camera counts
                // as not reachable.
                Assert.False(service.CheckConnectivityAsync(new DeviceConnectionInfo("ACCC99", "127.0.0.1", 8181), none, CancellationToken.None).Result);
                // The serial is right, but no simulated camera listens on this port, so the check
                // fails too.
                Assert.False(service.TryContactDeviceAsync(new DeviceConnectionInfo("ACCC81", "127.0.0.1", 8182), none, CancellationToken.None).Result);
            }
        }

        [Fact]
        public void ConnectionsAreKeptPerSerialAndConvertedToRemote()
        {
            using (var container = Container.Build())
            {
                var infos = container.Resolve<IConnectionInfoService>();
                // Both infos have the same serial. The later one replaces the earlier one, so the
                // stored port is 8181.
                infos.UpdateConnectionInfo(new[] { new DeviceConnectionInfo("ACCC81", "127.0.0.1", 80), new DeviceConnectionInfo("ACCC81", "127.0.0.1", 8181) });
                Assert.Equal(8181, infos.GetConnectionInfo("ACCC81").Port);
                // An unknown serial gives null instead of an exception.
                Assert.Null(infos.GetConnectionInfo("ACCC99"));

                var remote = container.Resolve<IConnectionInfoConverter>().ConvertToRemote(new DeviceConnectionInfo("accc81", "127.0.0.1", 8181));
                // The remote address is the upper-cased serial, then sixteen hex digits, then a
                // fixed suffix. The port becomes 80, and the info keeps the serial in its original
                // case.
                Assert.Matches("^ACCC81\\.[0-9a-f]{16}\\.remote\\.telvonex\\.invalid$", remote.Address);
                Assert.Equal(80, remote.Port);
                Assert.Equal("accc81", remote.SerialNumber);
            }
        }
    }
}
