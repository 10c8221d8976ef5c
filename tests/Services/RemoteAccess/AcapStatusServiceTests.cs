/*
 * Follows the remote-access add-on through install, start, stop and removal on a simulated camera,
 * and checks what IAcapStatusService and related services report at each step. A camera that
 * cannot be reached gives NoContact. A camera whose embedded development version is set to 1.5 is
 * checked with the add-on installed but stopped.
 */
namespace Tests.Services.RemoteAccess
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.RemoteAccess.Acap;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Parameters;

    using Xunit;

    public class AcapStatusServiceTests
    {
        /// <summary>
        ///     A started add-on waits for its setup; stopped and removed it is told so.
        /// </summary>
        [Fact]
        public async Task TheStatusFollowsTheAddOnStartedStoppedAndRemoved()
        {
            var camera = AddOnCameras.Add("127.0.0.43", "ACCC8E000043");
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            using (var container = Container.BuildWithoutSettings())
            {
                var status = container.Resolve<IAcapStatusService>();
                var startStop = container.Resolve<IAcapStartStopService>();
                var uploadRemove = container.Resolve<IAcapUploadRemoveService>();
                // Before InstallApplication the add-on is absent, so the status is NotInstalled.
                Assert.Equal(AcapStatus.NotInstalled, await status.GetStatusAsync(camera, CancellationToken.None));

                SimulatedCameras.Find(device).InstallApplication(SimulatedCamera.RemoteAccessApplication, "2.1");
                Assert.Equal(AcapStatus.Running, await startStop.StartAsync(device, CancellationToken.None));
                // Starting makes the simulated camera write OneTimeSetup "0", since it has no
                // device credentials yet; the services read this as waiting and not configured.
                Assert.Equal(AcapStatus.WaitingForCredentials, await status.GetStatusAsync(camera, CancellationToken.None));
                Assert.True(await container.Resolve<IOnetimeSetupStatusService>().IsAcapWaitingToBeConfiguredAsync(camera, CancellationToken.None));
                Assert.False(await container.Resolve<IAcapConfigurationCheckService>().IsAcapConfiguredAsync(camera, CancellationToken.None));

                Assert.Equal(AcapStatus.Stopped, await startStop.StopAsync(device, CancellationToken.None));
                Assert.Equal(AcapStatus.Stopped, await status.GetStatusAsync(camera, CancellationToken.None));
                // Removing returns NotRunning, while the status read afterwards is NotInstalled.
                Assert.Equal(AcapStatus.NotRunning, await uploadRemove.RemoveAsync(device, CancellationToken.None));
                Assert.Equal(AcapStatus.NotInstalled, await status.GetStatusAsync(camera, CancellationToken.None));

                // Same address as the first camera, but with port 8081 and a serial not added in
                // this test.
                var absent = new Camera(CameraId.NewId(), "Gone", "127.0.0.43", 8081, "ACCC8E000044", new NetworkCredential("root", "pw"), 0);
                Assert.Equal(AcapStatus.NoContact, await status.GetStatusAsync(absent, CancellationToken.None));

                // Older firmware cannot list its add-ons: the check starts a stopped one and stops it again.
                var older = AddOnCameras.Add("127.0.0.44", "ACCC8E000045");
                var olderCamera = SimulatedCameras.Find(new VapixDevice(older.Address, older.Port, older.Credentials));
                olderCamera.SetParameters(new Dictionary<string, string> { { Properties.EmbeddedDevelopment.Version, "1.5" } });
                olderCamera.InstallApplication(SimulatedCamera.RemoteAccessApplication, "2.1");
                Assert.Equal(AcapStatus.Stopped, await status.GetStatusAsync(older, CancellationToken.None));
                // The check leaves the add-on as it found it, not running.
                Assert.False(olderCamera.IsApplicationRunning(SimulatedCamera.RemoteAccessApplication));
            }
        }
    }
}
