namespace Tests.Services.Configuration
{
    using System.Linq;
    using System.Net;

    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Cameras;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.InstallCameras;
    using global::Services.Components.RecordConfiguration;

    using Telvonex.Vapix;

    using Xunit;

    public class ConfigurationTaskBuilderTests
    {
        [Fact]
        public void AnInstalledCamerasWholeSetupIsRead()
        {
            TestCameras.AddFactoryCamera(8411, "ACCC51");
            var camera = new Camera(CameraId.NewId(), "Entrance", "127.0.0.1", 8411, "ACCC51", new NetworkCredential("root", "pass"), 0);
            using (var container = Container.Build())
            {
                var vapixCamera = CameraConvert.ToVapixCamera(camera, false, false);
                container.Resolve<IStreamProfileActionRuleInstallation>().InstallAsync(vapixCamera, SimulatedCamera.SdCardDiskId).Wait();
                container.Resolve<ICapabilitiesService>().AddCameras(new[] { camera });

                var configuration = container.Resolve<IConfigurationTaskBuilder>().GetCameraConfigurationAsync(camera).Result;

                Assert.Equal(ConfigurationStatus.Ok, configuration.Status);
                Assert.Equal("P3265", configuration.ModelName);
                Assert.Equal(StorageStatus.SDCard, configuration.StorageStatus);
                Assert.Equal(SimulatedCamera.SdCardDiskId, configuration.SelectedStorageConfiguration.DiskId);
                Assert.Equal(CameraAudioStatus.Disabled, configuration.CameraAudioStatus);
                Assert.True(configuration.IsRotationSupported);
                Assert.Equal(new[] { "ACC_High", "ACC_Low" }, configuration.StreamProfiles.Select(profile => profile.Name).ToArray());
                Assert.Equal(new[] { "1920x1080", "640x360" }, configuration.StreamProfiles.Select(profile => profile.VideoResolution.ToString()).ToArray());
                Assert.True(configuration.ContinuousRecordConfiguration.IsEnabled);
                Assert.Equal("ACC_Low", configuration.ContinuousRecordConfiguration.StreamProfile.Name);
                Assert.Equal(RecordingType.VideoMotion, configuration.MotionRecordConfiguration.RecordingType);
                Assert.False(configuration.MotionRecordConfiguration.IsEnabled);
                Assert.Equal("ACC_MotionWindow", configuration.MotionRecordConfiguration.MotionDetectionWindow.Name);
            }
        }
    }
}
