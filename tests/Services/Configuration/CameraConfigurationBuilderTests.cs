/*
 * Builds configuration snapshots with ICameraConfigurationBuilder, starting from an empty one and
 * layering a motion recording setup and then an audio status on top. The camera service holds a
 * camera with the same id but a different name, and the snapshot is expected to use that live
 * instance.
 */
namespace Tests.Services.Configuration
{
    using System.Net;

    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.Cameras;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.RecordConfiguration;
    using global::Services.Components.StreamProfiles;

    using Xunit;

    public class CameraConfigurationBuilderTests
    {
        [Fact]
        public void SnapshotsTakeTheLiveCameraAndReplaceOnlyWhatChanged()
        {
            var id = CameraId.NewId();
            var credentials = new NetworkCredential("root", "pass");
            var live = new Camera(id, "Renamed", "127.0.0.1", 8818, "ACCE58", credentials, 0);
            using (var container = Container.Build())
            {
                container.Resolve<ICameraService>().AddRange(new[] { live });
                var builder = container.Resolve<ICameraConfigurationBuilder>();

                // The camera passed in is named Old and matches the live one only by id, yet the
                // snapshot takes the live instance.
                var empty = builder.BuildEmptyCameraConfiguration(new Camera(id, "Old", "127.0.0.1", 8818, "ACCE58", credentials, 0));
                var motion = new CameraRecordConfiguration(RecordingType.PirMotion, new StreamProfile("ACC_High", "S0", string.Empty, 0, new Resolution(1920, 1080), "h264", null), "SD_DISK", true, null, null);
                // Each Build call returns a new snapshot from the previous one with only the given
                // part and the status replaced.
                var withMotion = builder.BuildCameraConfiguration(ConfigurationStatus.Ok, motion, empty);
                // The Error status given here replaces the Ok from the previous step.
                var withAudio = builder.BuildCameraConfiguration(ConfigurationStatus.Error, CameraAudioStatus.Enabled, withMotion);

                Assert.Same(live, empty.Camera);
                Assert.Equal(ConfigurationStatus.Loading, empty.Status);
                Assert.Empty(empty.StreamProfiles);
                Assert.Same(motion, withAudio.MotionRecordConfiguration);
                // The continuous configuration stays null because no step set it.
                Assert.Null(withAudio.ContinuousRecordConfiguration);
                Assert.Equal(ConfigurationStatus.Error, withAudio.Status);
                Assert.Equal(CameraAudioStatus.Enabled, withAudio.CameraAudioStatus);
            }
        }
    }
}
