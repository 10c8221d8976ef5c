/*
 * Tests the configuration builder's write operations on simulated cameras. Each write takes a
 * configuration snapshot and returns a new one, and the tests pass the latest returned snapshot
 * into the next write. Reading the camera again afterwards shows that the change reached the
 * device. The cases cover record, stream profile, audio and motion window writes. They also cover
 * setting storage on a camera whose rules were never installed, and writing schedules while
 * switching the low stream action rule on and then off.
 */
namespace Tests.Services.Configuration
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Cameras;
    using global::Services.Components.Configuration;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.RecordConfiguration;
    using global::Services.Components.RecordSchedule;
    using global::Services.Components.Storage;
    using global::Services.Components.StreamProfiles;

    using Telvonex.Vapix;

    using Xunit;

    public class ConfigurationWritesTests
    {
        [Fact]
        public void EachWriteReturnsTheNewSnapshotAndTheCameraKeepsIt()
        {
            using (var container = Container.Build())
            {
                var camera = InstalledCameras.Add(container, 8812, "ACCE52");
                var builder = container.Resolve<IConfigurationTaskBuilder>();
                var stored = builder.GetCameraConfigurationAsync(camera).Result;

                var motion = stored.MotionRecordConfiguration;
                // This copies the stored motion configuration with recording enabled. Its last two
                // arguments are buffer values, and the reread below reads the 5 back as the post
                // buffer.
                var enabledMotion = new CameraRecordConfiguration(motion.RecordingType, motion.StreamProfile, motion.StorageId, true, motion.Schedules, motion.MotionDetectionWindow, null, 3, 5);
                var afterRecord = builder.SetCameraRecordConfigurationAsync(enabledMotion, stored).Result;
                var low = stored.StreamProfiles.Single(p => p.Name == "ACC_Low");
                // The first profile is kept as it is, and the low profile is rebuilt with a frame
                // rate of 10 as its only changed field.
                var profiles = new[] { stored.StreamProfiles.First(), new StreamProfile(low.Name, low.Id, low.Description, 10, low.VideoResolution, low.VideoEncoding, low.AdditionalParameters) };
                // The snapshot passed in is the one returned by the record write, so the chain
                // carries the enabled motion recording forward.
                var afterProfiles = builder.SetStreamProfilesAsync(profiles, afterRecord).Result;
                var afterAudio = builder.SetAudioAsync(true, afterProfiles).Result;
                // Motion already has a detection window from installation, so this call returns
                // that window, as the id check below confirms.
                var window = builder.GetOrAddDefaultMotionDetectionWindowAsync(afterAudio).Result;

                Assert.Equal(ConfigurationStatus.Ok, afterAudio.Status);
                Assert.True(afterAudio.MotionRecordConfiguration.IsEnabled);
                Assert.Equal(10, afterAudio.ContinuousRecordConfiguration.StreamProfile.FrameRate);
                Assert.Equal(CameraAudioStatus.Enabled, afterAudio.CameraAudioStatus);
                Assert.Equal(motion.MotionDetectionWindow.Id, window.Id);
                // Reading the camera again shows the writes reached the device and did not only
                // change the returned snapshots.
                var reread = builder.GetCameraConfigurationAsync(camera).Result;
                Assert.True(reread.MotionRecordConfiguration.IsEnabled);
                Assert.Equal(5, reread.MotionRecordConfiguration.PostBuffer);
                Assert.Equal(10, reread.StreamProfiles.Single(p => p.Name == "ACC_Low").FrameRate);
                Assert.Equal(CameraAudioStatus.Enabled, reread.CameraAudioStatus);

                // Removing the window leaves the reread motion configuration without any window.
                builder.RemoveDefaultMotionDetectionWindowAsync(reread, window).Wait();
                Assert.Null(builder.GetCameraConfigurationAsync(camera).Result.MotionRecordConfiguration.MotionDetectionWindow);
            }
        }

        [Fact]
        public void StorageSetOnACameraWithoutRulesInstallsThemOnThatDisk()
        {
            // This is only a factory camera, with no profiles or rules installed, which is why its
            // first read reports a configuration error.
            TestCameras.AddFactoryCamera(8813, "ACCE53");
            var camera = new Camera(CameraId.NewId(), "Yard", "127.0.0.1", 8813, "ACCE53", new NetworkCredential("root", "pass"), 0);
            using (var container = Container.Build())
            {
                // The camera is registered with the capabilities cache before the builder reads
                // it.
                container.Resolve<ICapabilitiesService>().AddCameras(new[] { camera });
                var builder = container.Resolve<IConfigurationTaskBuilder>();
                var stored = builder.GetCameraConfigurationAsync(camera).Result;
                var sdCard = container.Resolve<IStorageConfigurationService>().RetrieveStorageConfigurationsAsync(camera, CancellationToken.None).Result.Single(s => s.DiskId == SimulatedCamera.SdCardDiskId);

                // The storage write takes a sequence of snapshots and returns a sequence of
                // results. With one snapshot given, a single result is expected.
                var result = builder.SetStorageConfigurationAsync(sdCard, new[] { stored }).Result.Single();

                Assert.Equal(ConfigurationStatus.ConfigurationError, stored.Status);
                Assert.Equal(ConfigurationStatus.Ok, result.Status);
                Assert.Equal(StorageStatus.SDCard, result.StorageStatus);
                // Both the continuous and the motion configuration now point at the SD card disk,
                // so the rules were installed on the chosen storage.
                Assert.Equal(SimulatedCamera.SdCardDiskId, result.ContinuousRecordConfiguration.StorageId);
                Assert.Equal(SimulatedCamera.SdCardDiskId, result.MotionRecordConfiguration.StorageId);
            }
        }

        [Fact]
        public void AScheduledRecordingAndTheLowStreamSwitchReachTheCameraRules()
        {
            using (var container = Container.Build())
            {
                var camera = InstalledCameras.Add(container, 8814, "ACCE54");
                var vapixCamera = InstalledCameras.ToVapixCamera(camera);
                var builder = container.Resolve<IConfigurationTaskBuilder>();
                var actionRules = container.Resolve<IActionRuleService>();
                var stored = builder.GetCameraConfigurationAsync(camera).Result;
                // A weekly schedule from 22:00 to midnight on Mondays is added to the camera, and
                // its id is kept.
                var scheduleId = container.Resolve<IRecordScheduleService>().AddRecordScheduleAsync(camera.Address, camera.Port, camera.Credentials, new WeeklySchedule("Nights", TimeSpan.FromHours(22), TimeSpan.FromHours(24), new ReadOnlyCollection<DayOfWeek>(new[] { DayOfWeek.Monday }))).Result;
                var continuous = stored.ContinuousRecordConfiguration;
                // This copies the continuous configuration with that schedule as its only active
                // schedule and with no motion window.
                var scheduled = new CameraRecordConfiguration(continuous.RecordingType, continuous.StreamProfile, continuous.StorageId, true, continuous.Schedules, null, new[] { scheduleId });
                // These parameters ask the schedule write to also switch the low action rule, with
                // multistreaming on. The presence check right after it shows the rule was added.
                var switchOn = new UpdateStreamProfileParameters { VapixCamera = vapixCamera, IsSwitchingLowActionRuleOnOrOff = true, IsMultistreamingEnabled = true };

                var afterSchedule = builder.SetScheduleConfigurationAsync(scheduled, stored, switchOn).Result;
                var lowRuleAfterOn = actionRules.IsLowActionRulePresentAsync(vapixCamera, CancellationToken.None).Result;
                // Parameters with only the camera set turn the low rule off, as the last presence
                // check shows.
                var afterSwitch = builder.SetLowActionRuleSwitchAsync(afterSchedule, new UpdateStreamProfileParameters { VapixCamera = vapixCamera }).Result;

                Assert.Equal(new[] { scheduleId }, afterSchedule.ContinuousRecordConfiguration.ActiveScheduleIds);
                // Reading the camera again shows the active schedule was stored on the device and
                // not only in the returned snapshot.
                Assert.Equal(new[] { scheduleId }, builder.GetCameraConfigurationAsync(camera).Result.ContinuousRecordConfiguration.ActiveScheduleIds);
                Assert.True(lowRuleAfterOn);
                Assert.Equal(ConfigurationStatus.Ok, afterSwitch.Status);
                Assert.False(actionRules.IsLowActionRulePresentAsync(vapixCamera, CancellationToken.None).Result);
            }
        }
    }
}
