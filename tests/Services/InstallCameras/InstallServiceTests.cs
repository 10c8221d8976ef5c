namespace Tests.Services.InstallCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Firmware;
    using global::Services.Components.InstallCameras;
    using global::Services.Components.SetupParameters;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    using Tests.Services.Firmware;

    using Xunit;

    public class InstallServiceTests
    {
        [Fact]
        public void ACameraIsUpgradedAndInstalledFullyAndACameraThatFailsIsNamed()
        {
            var simulated = TestCameras.AddFactoryCamera(8401, "ACCC41");
            // The reachable camera gets the simulated camera's single disk as its SD card; the
            // unreachable one gets none.
            var installed = NewInstallCamera(8401, "ACCC41", simulated.GetDisks().Single());
            var unreachable = NewInstallCamera(8402, "ACCC42", null);
            var statuses = new List<InstallationStatus>();
            using (var container = Container.BuildWithoutSettings())
            using (var scope = container.BeginLifetimeScope(builder => builder.RegisterType<InstantTimeSource>().As<ITimeSource>()))
            {
                FirmwareCloud.Start(container, "P3265", "10.2.0");
                // The list is built from a camera with the same port, model and version as the
                // InstallCamera, so 10.2.0 counts as an upgrade for it.
                var products = scope.Resolve<IFirmwareListService>().GetUpdateableProductsAsync(new[] { new WizardCamera("127.0.0.1", 8401, "P3265", "9.80.1") }, CancellationToken.None).Result;

                var result = scope.Resolve<IInstallService>().InstallCamerasAsync(
                    new[] { installed, unreachable }, "new-password", products, (status, camera) => { if (camera == installed) { statuses.Add(status); } }, CancellationToken.None).Result;

                Assert.Equal(new[] { unreachable }, result.FailedCameras);
            }

            Assert.Equal(new[] { InstallationStatus.Download, InstallationStatus.Upload, InstallationStatus.Restarting, InstallationStatus.FormatSdCard, InstallationStatus.Configuration, InstallationStatus.Done }, statuses.ToArray());
            // The root account and an admin account are both connected with the new password; only
            // the admin connection is used for the reads.
            SimulatedCameras.Connect(new VapixDevice("127.0.0.1", 8401, new NetworkCredential("root", "new-password")));
            var camera = SimulatedCameras.Connect(new VapixDevice("127.0.0.1", 8401, new NetworkCredential("admin", "new-password")));
            var parameters = camera.GetParameters(new[] { "Properties.Firmware.Version", "Time.NTP.Server", "System.CaptureFrequencySet", "AudioSource.A0.AudioEncoding", "StreamProfile" });
            Assert.Equal("10.2.0", parameters["Properties.Firmware.Version"]);
            Assert.Equal("pool.ntp.org", parameters["Time.NTP.Server"]);
            Assert.Equal("yes", parameters["System.CaptureFrequencySet"]);
            Assert.Equal("aac", parameters["AudioSource.A0.AudioEncoding"]);
            // The names of the two stream profiles show up among the values returned for the
            // StreamProfile group.
            Assert.Contains("ACC_High", parameters.Values);
            Assert.Contains("ACC_Low", parameters.Values);
            Assert.Equal(new[] { "ACC_StorageStatusLed", "ACC_ContinuousRecording", "ACC_MotionRecording" }, camera.GetActionRules().Select(rule => rule.Name));
            // Formatting the SD card leaves it requiring ext4.
            Assert.Equal(RequiredFileSystem.ext4, camera.GetRequiredFileSystem(SimulatedCamera.SdCardDiskId));
        }

        /// <summary>
        /// Every camera here is a P3265 on 9.80.1 at the local host with root/pass; only the name,
        /// port, serial number and SD card vary.
        /// </summary>
        private static InstallCamera NewInstallCamera(int port, string serialNumber, Disk sdCard)
        {
            return new InstallCamera("Camera " + serialNumber, "127.0.0.1", port, new NetworkCredential("root", "pass"), 0, false, false, false, serialNumber, sdCard, null, false, TiltOrientation.NotApplicable, "P3265", "9.80.1");
        }

        /// <summary>
        ///     A clock whose waits end at once, so the wait for the upgraded camera's restart takes
        ///     no time.
        /// </summary>
        private class InstantTimeSource : ITimeSource
        {
            /// <summary>
            /// The time zone and clock reads below use the real clock; only the waits are
            /// shortened.
            /// </summary>
            public TimeZoneInfo LocalTimeZoneInfo
            {
                get { return TimeZoneInfo.Local; }
            }

            public DateTime GetLocalTime()
            {
                return DateTime.Now;
            }

            public DateTime GetUtcTime()
            {
                return DateTime.UtcNow;
            }

            public Task DelayAsync(TimeSpan dueTime, CancellationToken ct = default(CancellationToken))
            {
                // A zero delay finishes at once, or comes back canceled if the token is already
                // canceled.
                return Task.Delay(0, ct);
            }

            public CancellationTokenSource CreateCtsCanceledAfter(TimeSpan dueTime)
            {
                // Unlike DelayAsync, this still uses the full duration, so timeouts set through it
                // are not shortened.
                return new CancellationTokenSource(dueTime);
            }
        }
    }
}
