/*
 * Checks when the UPnP service counts a camera as connected. It first fails with
 * RemoteAccessException for a camera that is neither in the stored camera list nor synchronized to
 * the site. The test then stores the camera, synchronizes the site, and turns on the name service,
 * NAT traversal and dynamic DNS, in that order. After that, only the router's address and port
 * count as connected. Disabling UPnP returns true and leaves IsUpnpEnabledAsync false.
 */
namespace Tests.Services.RemoteAccess
{
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.InternetAccess;
    using global::Services.Components.InternetAccess.Private;
    using global::Services.Components.RemoteAccess;
    using global::Services.Components.Sites;

    using Telvonex.RemoteAccess;
    using Telvonex.Vapix;

    using Tests.Services.InternetAccess;

    using Xunit;

    public class UpnpServiceTests
    {
        /// <summary>
        ///     With its name service and NAT traversal on, the camera of the cloud site is reached at
        ///     its router's address; turning UPnP off switches both off.
        /// </summary>
        [Fact]
        public async Task UpnpIsToldOnAndConnectedAtTheRoutersAddressThenTurnedOff()
        {
            SimulatedCameras.Add("127.0.0.1", 8652, "ACCC8E000052", "P1448", "pw").ConnectToRouter("203.0.113.52", 40052);
            var camera = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 8652, "ACCC8E000052", new NetworkCredential("root", "pw"), 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var upnp = container.Resolve<IUpnpService>();
                var sites = container.Resolve<ISiteService>();
                sites.CurrentSite = sites.AddNewSite("Harbour");
                // The UPnP service throws RemoteAccessException here rather than returning false,
                // because the camera is not yet stored and the site is not yet synchronized.
                await Assert.ThrowsAsync<RemoteAccessException>(() => upnp.IsCameraUpnpConnectedAsync(camera, CancellationToken.None));

                container.Resolve<ICameraListSettingService>().AddRange(new[] { new StoredCamera(camera.Id, "Gate", "127.0.0.1", 8652, "ACCC8E000052", 0) });
                // Synchronization runs after the camera is stored, so the new site carries the
                // camera before the remote-access services are enabled on it.
                await container.Resolve<IInternetSiteSyncService>().SynchronizeAsync(false, CancellationToken.None);
                await container.Resolve<ITelvonexNSService>().EnableTelvonexNSAsync(camera);
                await container.Resolve<IGatewayService>().EnableNATTraversalAsync(camera);
                await container.Resolve<IDynamicDnsService>().RegisterCameraAsync("ACCC8E000052", token, CancellationToken.None);
                // The external camera keeps the same id, serial and credentials and differs only
                // in address and port, matching the router mapping set up at the start.
                var external = new Camera(camera.Id, "Gate", "203.0.113.52", 40052, "ACCC8E000052", camera.Credentials, 0);

                Assert.True(await upnp.IsUpnpEnabledAsync(camera, CancellationToken.None));
                Assert.True(await upnp.IsCameraUpnpConnectedAsync(external, CancellationToken.None));
                // The camera's own loopback address is reported as not connected even though UPnP
                // is enabled for it.
                Assert.False(await upnp.IsCameraUpnpConnectedAsync(camera, CancellationToken.None));

                Assert.True(await upnp.DisableUpnpAsync(camera, CancellationToken.None));
                Assert.False(await upnp.IsUpnpEnabledAsync(camera, CancellationToken.None));
            }
        }
    }
}
