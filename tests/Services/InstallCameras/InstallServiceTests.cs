namespace Tests.Services.InstallCameras
{
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.InstallCameras;
    using global::Services.Components.Storage;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;
using Telvonex.Vapix.Users;
    using Telvonex.Web.Firmware;

    using Xunit;

    public class InstallServiceTests
    {
        [Fact]
        public void ACameraIsInstalledFullyAndACameraThatFailsIsNamed()
        {
            var simulated = TestCameras.AddFactoryCamera(8401, "ACCC41");
            // Installed by a second administrator: the client's administrator account is root itself.
            simulated.SetUser(new User("installer", UserGroup.Admin, false, "installer-pw"), false);
            var sdCard = simulated.GetDisks().Single();
            var installed = NewInstallCamera(8401, "ACCC41", sdCard);
            var unreachable = NewInstallCamera(8402, "ACCC42", null);
            var statuses = new System.Collections.Generic.List<InstallationStatus>();
            using (var container = Container.Build())
            {
                var result = container.Resolve<IInstallService>().InstallCamerasAsync(
                    new[] { installed, unreachable }, "new-password", Enumerable.Empty<Product>(), (status, camera) => { if (camera == installed) { statuses.Add(status); } }, CancellationToken.None).Result;

                Assert.Equal(new[] { unreachable }, result.FailedCameras);
            }

            Assert.Equal(new[] { InstallationStatus.FormatSdCard, InstallationStatus.Configuration, InstallationStatus.Done }, statuses.ToArray());
            var camera = SimulatedCameras.Connect(new VapixDevice("127.0.0.1", 8401, new NetworkCredential("root", "new-password")));
            var parameters = camera.GetParameters(new[] { "Time.NTP.Server", "System.CaptureFrequencySet", "AudioSource.A0.AudioEncoding", "StreamProfile" });
            Assert.Equal("pool.ntp.org", parameters["Time.NTP.Server"]);
            Assert.Equal("yes", parameters["System.CaptureFrequencySet"]);
            Assert.Equal("aac", parameters["AudioSource.A0.AudioEncoding"]);
            Assert.Contains("ACC_High", parameters.Values);
            Assert.Contains("ACC_Low", parameters.Values);
            Assert.Equal(new[] { "ACC_StorageStatusLed", "ACC_ContinuousRecording", "ACC_MotionRecording" }, camera.GetActionRules().Select(rule => rule.Name));
            Assert.Equal(RequiredFileSystem.ext4, camera.GetRequiredFileSystem(SimulatedCamera.SdCardDiskId));
        }

        private static InstallCamera NewInstallCamera(int port, string serialNumber, Disk sdCard)
        {
            return new InstallCamera("Camera " + serialNumber, "127.0.0.1", port, new NetworkCredential("installer", "installer-pw"), 0, false, false, false, serialNumber, sdCard, null, false, TiltOrientation.Wall, "P3265", "9.80.1");
        }
    }
}
