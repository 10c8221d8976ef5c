/*
 * The group overload converts every camera and creates their default profiles in one call, then
 * adds each camera's two rules on the given disk. The single-camera overload does the same for one
 * VapixCamera and never uses the PIR sensor. Video motion rules first fetch or add a detection
 * window on the camera, while PIR rules skip that step.
 */
namespace Services.Components.InstallCameras.Private
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    using Services.Components.Cameras;
    using Services.Components.MotionDetection.Vmd;
    using Services.Components.RecordConfiguration;
    using Services.Components.StreamProfiles;

    /// <summary>
    /// Creates the missing default profiles of all sources of a device first, then per source a
    /// continuous rule recording the low profile (enabled) and a motion rule recording the high
    /// profile (disabled until the user turns it on).
    /// </summary>
    internal class StreamProfileActionRuleInstallation : IStreamProfileActionRuleInstallation
    {
        #region Dependencies

        /// <summary>
        /// The four services are set only by the constructor: profiles come from the first, profile
        /// names from the second, rules from the third and motion windows from the fourth.
        /// </summary>
        private readonly IStreamProfileService streamProfileService;
        private readonly IStreamProfileSettingsService streamProfileSettingsService;
        private readonly IScheduledRecordingService scheduledRecordingService;
        private readonly IMotionDetectionService motionDetectionService;

        #endregion

        public StreamProfileActionRuleInstallation(IStreamProfileService streamProfileService, IStreamProfileSettingsService streamProfileSettingsService, IScheduledRecordingService scheduledRecordingService, IMotionDetectionService motionDetectionService)
        {
            this.streamProfileService = streamProfileService;
            this.streamProfileSettingsService = streamProfileSettingsService;
            this.scheduledRecordingService = scheduledRecordingService;
            this.motionDetectionService = motionDetectionService;
        }

        /// <summary>
        /// A null disk returns without error, so such a group gets neither profiles nor rules, and
        /// no exception.
        /// </summary>
        public async Task InstallAsync(IEnumerable<InstallCamera> camerasSameSerial, Disk disk)
        {
            Parameter.RequiresNotNull(camerasSameSerial, "camerasSameSerial");

            if (disk == null)
            {
                // First() throws on an empty group; the null check above covers only the sequence
                // itself.
                Log.Info("No disk for {0}, no recording rules installed", camerasSameSerial.First());
                return;
            }

            try
            {
                // All profiles of the group are created before any rule is added, so every rule
                // refers to a profile that already exists.
                var cameras = camerasSameSerial.Select(CameraConvert.ToVapixCamera).ToList();
                await this.streamProfileService.CreateDefaultStreamProfilesAsync(cameras, CancellationToken.None);
                foreach (var installCamera in camerasSameSerial)
                {
                    // Each camera uses its own PIR flag, so cameras of one group can get different
                    // motion rule types.
                    await this.InstallRulesAsync(CameraConvert.ToVapixCamera(installCamera), disk.Id, installCamera.HasPirSupport);
                }
            }
            catch (VapixException e)
            {
                // Only VapixException is wrapped into CameraInstallException; other exception
                // types pass through unchanged.
                Log.Warn("Failed to install stream profiles and recording rules on {0}: {1}", camerasSameSerial.First(), e);
                throw new CameraInstallException("Failed to install stream profiles and recording rules.", e);
            }
        }

        /// <summary>
        /// Unlike the group overload, this one rejects a null or blank disk id instead of skipping,
        /// and it does not wrap VapixException.
        /// </summary>
        public async Task InstallAsync(VapixCamera camera, string diskId)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNullOrWhiteSpace(diskId, "diskId");

            await this.streamProfileService.CreateDefaultStreamProfilesAsync(camera, CancellationToken.None);
            // PIR is always off here, so the motion rule records on a video motion window.
            await this.InstallRulesAsync(camera, diskId, false);
        }

        public Task CreateDefaultContinuousConfigurationAsync(VapixCamera camera, string storageId, string streamProfileName)
        {
            Log.Info("Adding continuous recording of {0} to {1} on {2}", streamProfileName, storageId, camera);
            // The true argument enables the rule at once, and no detection window is passed for
            // continuous recording.
            var configuration = new ScheduledRecordConfiguration(RecordingType.Continuous, storageId, true, streamProfileName);
            // Returns the service task directly without awaiting, so its exceptions surface where
            // the caller awaits.
            return this.scheduledRecordingService.SetScheduledRecordConfigurationAsync(camera, configuration, null, false);
        }

        public async Task CreateDefaultMotionConfigurationAsync(VapixCamera camera, string storageId, string streamProfileName, bool usePirSensor)
        {
            Log.Info("Adding motion recording of {0} to {1} on {2}, PIR: {3}", streamProfileName, storageId, camera, usePirSensor);
            // The window stays null for PIR recording; only video motion needs a window, which is
            // fetched or added on the camera first.
            MotionDetectionWindow window = null;
            if (!usePirSensor)
            {
                window = await this.motionDetectionService.GetOrAddDefaultMotionDetectionWindowAsync(camera, CancellationToken.None);
            }

            // The false argument leaves the rule disabled. For example, usePirSensor true gives
            // PirMotion with a null window, and false gives VideoMotion with the camera's window.
            var configuration = new ScheduledRecordConfiguration(usePirSensor ? RecordingType.PirMotion : RecordingType.VideoMotion, storageId, false, streamProfileName);
            await this.scheduledRecordingService.SetScheduledRecordConfigurationAsync(camera, configuration, window, false);
        }

        /// <summary>
        /// Adds the continuous rule before the motion rule; each profile name is looked up per
        /// camera from the settings service.
        /// </summary>
        private async Task InstallRulesAsync(VapixCamera camera, string diskId, bool hasPirSupport)
        {
            await this.CreateDefaultContinuousConfigurationAsync(camera, diskId, this.streamProfileSettingsService.GetDefaultLowProfileName(camera));
            await this.CreateDefaultMotionConfigurationAsync(camera, diskId, this.streamProfileSettingsService.GetDefaultHighProfileName(camera), hasPirSupport);
        }
    }
}
