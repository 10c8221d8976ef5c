namespace Tests.Services.DeviceConnection
{
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.DeviceConnection;

    using Telvonex.Vapix;

    using Xunit;

    public class DeviceConnectivityServiceTests
    {
        [Fact]
        public void OnlyTheExpectedCameraCountsAsReachable()
        {
            SimulatedCameras.Add("127.0.0.1", 8181, "ACCC81", "P1448", "secret");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IDeviceConnectivityService>();
                var none = new NetworkCredential();
                Assert.True(service.TryContactDeviceAsync(new DeviceConnectionInfo("accc81", "127.0.0.1", 8181), none, CancellationToken.None).Result);
                Assert.False(service.CheckConnectivityAsync(new DeviceConnectionInfo("ACCC99", "127.0.0.1", 8181), none, CancellationToken.None).Result);
                Assert.False(service.TryContactDeviceAsync(new DeviceConnectionInfo("ACCC81", "127.0.0.1", 8182), none, CancellationToken.None).Result);
            }
        }

        [Fact]
        public void ConnectionsAreKeptPerSerialAndConvertedToRemote()
        {
            using (var container = Container.Build())
            {
                var infos = container.Resolve<IConnectionInfoService>();
                infos.UpdateConnectionInfo(new[] { new DeviceConnectionInfo("ACCC81", "127.0.0.1", 80), new DeviceConnectionInfo("ACCC81", "127.0.0.1", 8181) });
                Assert.Equal(8181, infos.GetConnectionInfo("ACCC81").Port);
                Assert.Null(infos.GetConnectionInfo("ACCC99"));

                var remote = container.Resolve<IConnectionInfoConverter>().ConvertToRemote(new DeviceConnectionInfo("accc81", "127.0.0.1", 8181));
                Assert.Matches("^ACCC81\\.[0-9a-f]{16}\\.remote\\.telvonex\\.invalid$", remote.Address);
                Assert.Equal(80, remote.Port);
                Assert.Equal("accc81", remote.SerialNumber);
            }
        }
    }
}
