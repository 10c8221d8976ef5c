/*
 * Reads the whole configuration of a camera that has the client's profiles and rules installed,
 * after two completed recordings are added to its simulated device. It checks each part of the
 * snapshot against that setup: model, storage, audio, rotation, oldest recording, stream profiles
 * and both record configurations.
 */
namespace Tests.Services.Configuration
{
    using System;
    using System.Linq;

    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.RecordConfiguration;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Recordings;

    using Xunit;

    public class ConfigurationTaskBuilderTests
    {
        [Fact]
        public void AnInstalledCamerasWholeSetupIsRead()
        {
            using (var container = Container.Build())
            {
                var camera = InstalledCameras.Add(container, 8811, "ACCE51");
                var simulated = SimulatedCameras.Find(InstalledCameras.ToVapixCamera(camera));
                // The recordings are added with the later day first, so the expected oldest
                // recording is not simply the first one added.
                foreach (var day in new[] { 3, 2 })
                {
                    simulated.AddRecording(new VapixRecording("rec" + day, SimulatedCamera.SdCardDiskId, "continuous", 0, new DateTime(2024, 5, day, 0, 0, 0, DateTimeKind.Utc), null, null, RecordingStatus.Completed, false, new VideoInfo(640, 360, "15:1")));
                }

                var configuration = container.Resolve<IConfigurationTaskBuilder>().GetCameraConfigurationAsync(camera).Result;

                Assert.Equal(ConfigurationStatus.Ok, configuration.Status);
                Assert.Equal("P3265", configuration.ModelName);
                Assert.Equal(StorageStatus.SDCard, configuration.StorageStatus);
                Assert.Equal(SimulatedCamera.SdCardDiskId, configuration.SelectedStorageConfiguration.DiskId);
                Assert.Equal(CameraAudioStatus.Disabled, configuration.CameraAudioStatus);
                Assert.True(configuration.IsRotationSupported);
                Assert.Equal(new DateTime(2024, 5, 2, 0, 0, 0, DateTimeKind.Utc), configuration.OldestRecording);
                // The profiles come back high first, then low, with the high one at 1920x1080 and
                // the low one at 640x360.
                Assert.Equal(new[] { "ACC_High", "ACC_Low" }, configuration.StreamProfiles.Select(profile => profile.Name).ToArray());
                Assert.Equal(new[] { "1920x1080", "640x360" }, configuration.StreamProfiles.Select(profile => profile.VideoResolution.ToString()).ToArray());
                // After installation, continuous recording is enabled on the low profile.
                Assert.True(configuration.ContinuousRecordConfiguration.IsEnabled);
                Assert.Equal("ACC_Low", configuration.ContinuousRecordConfiguration.StreamProfile.Name);
                Assert.Equal(RecordingType.VideoMotion, configuration.MotionRecordConfiguration.RecordingType);
                // After installation, the motion rule is disabled but already has its detection
                // window.
                Assert.False(configuration.MotionRecordConfiguration.IsEnabled);
                Assert.Equal("ACC_MotionWindow", configuration.MotionRecordConfiguration.MotionDetectionWindow.Name);
            }
        }
    }
}
