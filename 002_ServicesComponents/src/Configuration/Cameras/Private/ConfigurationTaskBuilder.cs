/*
 * Reads and changes the configuration of a networked camera's video source through VAPIX clients
 * and services, and turns each outcome into a CameraConfiguration through the injected builder.
 * Each public method converts the stored camera into a VAPIX device, video source or camera and
 * calls one or more services. Camera failures such as NoContactException,
 * InvalidCredentialsException and other VapixException types are mostly turned into a
 * ConfigurationStatus rather than passed on. GetCameraConfigurationAsync gathers capabilities,
 * audio, record rules, storage, the oldest recording and stream profiles in a fixed order, because
 * the multi-port and multi-view flags from the first step feed the later calls.
 * SetStorageConfigurationAsync applies one storage choice through the first camera and then points
 * each given configuration's record rules at the resulting disk. Both paths derive storage health
 * from the disk state with GetStorageStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Vapix;
using Telvonex.Vapix.Disks;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters;
using Telvonex.Vapix.Recordings;
using Services.Components.AudioConfiguration;
using Services.Components.CameraCapabilities;
using Services.Components.Cameras;
using Services.Components.InstallCameras;
using Services.Components.MotionDetection.Vmd;
using Services.Components.RecordConfiguration;
using Services.Components.Storage;
using Services.Components.StreamProfiles;
using Core.Threading;
using StreamProfile = Services.Components.StreamProfiles.StreamProfile;

namespace Services.Components.Configuration.Cameras.Private
{
    /// <summary>
    /// Keeps no per-camera state apart from the device lock; every set method works from the stored
    /// configuration it is given.
    /// </summary>
    internal class ConfigurationTaskBuilder : IConfigurationTaskBuilder
    {
        /// <summary>
        /// IsRotationSupported treats a rotation parameter equal to this value, or a blank one, as
        /// no rotation support.
        /// </summary>
        private const string RotationNotSupported = "0";
        private readonly ICameraConfigurationBuilder cameraConfigurationBuilder;
        private readonly IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation;
        private readonly IRecordConfigurationService recordConfigurationService;
        private readonly IStorageConfigurationService storageConfigurationService;
        private readonly ICapabilitiesService capabilitiesService;
        private readonly IStatusInstallation statusInstallation;
        private readonly IRecordingClient recordingClient;
        private readonly IMotionDetectionService motionDetectionService;
        private readonly IAudioConfigurationService audioConfigurationService;
        private readonly IParamClient paramClient;
        private readonly IStreamProfileService streamProfileService;
        private readonly IScheduledRecordingService scheduledRecordingService;
        private readonly IActionRuleService actionRuleService;
        /// <summary>
        /// Taken in GetCameraConfigurationAsync with the camera's serial number as key and released
        /// when the using block disposes the handle; none of the set or update methods take it.
        /// </summary>
        private readonly AsyncDeviceLock deviceLock = new AsyncDeviceLock();

        /// <summary>
        /// All dependencies are stored as given and none is checked for null here, so a missing one
        /// shows up only when a method first uses it.
        /// </summary>
        public ConfigurationTaskBuilder(ICameraConfigurationBuilder cameraConfigurationBuilder,
            IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation,
            IRecordConfigurationService recordConfigurationService, IStorageConfigurationService storageConfigurationService,
            ICapabilitiesService capabilitiesService, IStatusInstallation statusInstallation, IRecordingClient recordingClient,
            IMotionDetectionService motionDetectionService, IAudioConfigurationService audioConfigurationService,
            IParamClient paramClient, IStreamProfileService streamProfileService, IScheduledRecordingService scheduledRecordingService,
            IActionRuleService actionRuleService)
        {
            this.cameraConfigurationBuilder = cameraConfigurationBuilder;
            this.streamProfileActionRuleInstallation = streamProfileActionRuleInstallation;
            this.recordConfigurationService = recordConfigurationService;
            this.storageConfigurationService = storageConfigurationService;
            this.capabilitiesService = capabilitiesService;
            this.statusInstallation = statusInstallation;
            this.recordingClient = recordingClient;
            this.motionDetectionService = motionDetectionService;
            this.audioConfigurationService = audioConfigurationService;
            this.paramClient = paramClient;
            this.streamProfileService = streamProfileService;
            this.scheduledRecordingService = scheduledRecordingService;
            this.actionRuleService = actionRuleService;
        }

        /// <summary>
        /// Reads the whole configuration of one video source under the device lock and lets the
        /// builder shape the result. GetConfigurationInfoAsync catches the camera failures it lists
        /// and returns them as the status inside the result, so those failures do not throw here.
        /// </summary>
        public async Task<CameraConfiguration> GetCameraConfigurationAsync(Camera camera)
        {
            Parameter.RequiresNotNull(camera);

            // The wait uses CancellationToken.None, so it cannot be cancelled; the lock is held
            // across both log lines, the full read and the builder call.
            using (await this.deviceLock.LockAsync(camera.SerialNumber, CancellationToken.None))
            {
                Log.Info("Update camera configuration for {0} - video source {1}", camera, camera.VideoSourceIndex);
                var configurationInfo = await this.GetConfigurationInfoAsync(camera);
                Log.Info("Finished updating camera configuration for {0} - video source {1}", camera, camera.VideoSourceIndex);
                return this.cameraConfigurationBuilder.BuildCameraConfiguration(configurationInfo);
            }
        }

        public Task<MotionDetectionWindow> GetOrAddDefaultMotionDetectionWindowAsync(CameraConfiguration cameraConfiguration)
        {
            Parameter.RequiresNotNull(cameraConfiguration);
            // The video source always uses plain HTTP and carries the stored video source index
            // and multi-port flag.
            var vapixVideoSource = new VapixVideoSource(cameraConfiguration.Camera.Address, cameraConfiguration.Camera.Port,
                cameraConfiguration.Camera.Credentials, cameraConfiguration.Camera.VideoSourceIndex,
                cameraConfiguration.IsMultiplePortDevice, VapixSecurityMode.Http);

            // No status mapping is done here, so camera failures reach the caller as exceptions.
            return this.motionDetectionService.GetOrAddDefaultMotionDetectionWindowAsync(vapixVideoSource, CancellationToken.None);
        }

        /// <summary>
        /// Writes a continuous or motion record configuration to the camera and reports the outcome
        /// as a status in a rebuilt configuration. Only NoContactException,
        /// InvalidCredentialsException and VapixException are caught; any other exception reaches
        /// the caller.
        /// </summary>
        public async Task<CameraConfiguration> SetCameraRecordConfigurationAsync(CameraRecordConfiguration cameraRecordConfiguration,
            CameraConfiguration storedCameraConfiguration)
        {
            Parameter.RequiresNotNull(cameraRecordConfiguration);
            Parameter.RequiresNotNull(storedCameraConfiguration);

            // Starts at Ok and changes only when a failure is caught; this value, not the stored
            // status, is what goes to the builder.
            var status = ConfigurationStatus.Ok;
            var camera = storedCameraConfiguration.Camera;
            // Both device-shape flags come from the stored configuration, not from a new
            // capabilities read.
            var vapixCamera = CameraConvert.ToVapixCamera(camera, storedCameraConfiguration.IsMultiplePortDevice, storedCameraConfiguration.IsMultipleViewDevice);

            try
            {
                await this.recordConfigurationService.SetCameraRecordConfigurationAsync(vapixCamera, cameraRecordConfiguration, false);
            }
            catch (NoContactException e)
            {
                status = ConfigurationStatus.NoContact;

                Log.Warn("No contact on camera {0}, video source {1}, setting record configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (InvalidCredentialsException e)
            {
                status = ConfigurationStatus.InvalidCredentials;

                Log.Warn("Invalid credentials on camera {0}, video source {1}, setting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (VapixException e)
            {
                status = ConfigurationStatus.Error;

                Log.Warn("Unknown error {0}, video source {1}, setting record configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            // Reached on success and after each caught failure, so in those cases the caller gets
            // a configuration rather than an exception.
            return this.cameraConfigurationBuilder.BuildCameraConfiguration(status, cameraRecordConfiguration, storedCameraConfiguration);
        }

        /// <summary>
        /// Sends the schedule part of a record configuration, together with the stream profile
        /// switches, to the scheduled recording service. Failures become a status in the same way
        /// as in SetCameraRecordConfigurationAsync.
        /// </summary>
        public async Task<CameraConfiguration> SetScheduleConfigurationAsync(CameraRecordConfiguration cameraRecordConfiguration,
            CameraConfiguration storedCameraConfiguration, UpdateStreamProfileParameters streamProfileParameters)
        {
            Parameter.RequiresNotNull(cameraRecordConfiguration);
            Parameter.RequiresNotNull(storedCameraConfiguration);
            Parameter.RequiresNotNull(streamProfileParameters);
            var status = ConfigurationStatus.Ok;
            var camera = storedCameraConfiguration.Camera;
            // BuildScheduledRecordConfiguration reads StreamProfile.Name, so
            // cameraRecordConfiguration.StreamProfile must not be null; a null profile throws
            // before the try block, and that exception is not mapped to a status.
            var scheduledRecordConfiguration = BuildScheduledRecordConfiguration(cameraRecordConfiguration);
            var parameters = BuildScheduleRecordParameters(cameraRecordConfiguration, streamProfileParameters, scheduledRecordConfiguration);
            try
            {
                await this.scheduledRecordingService.SetScheduledRecordConfigurationAsync(parameters);
            }
            catch (NoContactException e)
            {
                status = ConfigurationStatus.NoContact;

                Log.Warn("No contact on camera {0}, video source {1}, setting record configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (InvalidCredentialsException e)
            {
                status = ConfigurationStatus.InvalidCredentials;

                Log.Warn("Invalid credentials on camera {0}, video source {1}, setting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (VapixException e)
            {
                status = ConfigurationStatus.Error;

                Log.Warn("Unknown error {0}, video source {1}, setting record configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            return this.cameraConfigurationBuilder.BuildCameraConfiguration(status, cameraRecordConfiguration, storedCameraConfiguration);
        }

        /// <summary>
        /// Turns the low action rule on or off according to IsMultistreamingEnabled. The call
        /// targets the VAPIX camera carried in streamProfileParameters, not a camera built from the
        /// stored configuration.
        /// </summary>
        public async Task<CameraConfiguration> SetLowActionRuleSwitchAsync(CameraConfiguration storedCameraConfiguration,
            UpdateStreamProfileParameters streamProfileParameters)
        {
            Parameter.RequiresNotNull(storedCameraConfiguration);
            Parameter.RequiresNotNull(streamProfileParameters);

            var camera = storedCameraConfiguration.Camera;
            // Starts from the stored status rather than Ok, so a successful call keeps the earlier
            // status; only a caught failure replaces it.
            var status = storedCameraConfiguration.Status;

            try
            {
                // CancellationToken.None means this camera call cannot be cancelled from here.
                await this.actionRuleService.UpdateLowActionRuleSwitchAsync(streamProfileParameters.VapixCamera,
                    streamProfileParameters.IsMultistreamingEnabled, CancellationToken.None);
            }
            catch (NoContactException e)
            {
                status = ConfigurationStatus.NoContact;

                Log.Warn("No contact on camera {0}, video source {1}, updating low action rule, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (InvalidCredentialsException e)
            {
                status = ConfigurationStatus.InvalidCredentials;

                Log.Warn("Invalid credentials on camera {0}, video source {1}, updating low action rule, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (VapixException e)
            {
                status = ConfigurationStatus.Error;

                Log.Warn("Unknown error {0}, video source {1}, updating low action rule, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            // Uses the static builder overload with the stored storage status, so this call never
            // changes the reported storage state.
            return CameraConfigurationBuilder.BuildCameraConfiguration(storedCameraConfiguration, status, storedCameraConfiguration.StorageStatus);
        }

        /// <summary>
        /// Applies one storage choice and then refreshes each given configuration. If setting or
        /// listing storage fails, every input configuration is rebuilt with an error status and the
        /// per-camera loop is skipped. Otherwise each entry's record rules are moved to the new
        /// disk and its record, storage and oldest-recording details are read again. Failures are
        /// recorded per entry, so one camera's problem does not fail the others.
        /// </summary>
        public async Task<IEnumerable<CameraConfiguration>> SetStorageConfigurationAsync(StorageConfiguration storageConfiguration,
            IList<CameraConfiguration> currentConfigurations)
        {
            Parameter.RequiresNotNull(storageConfiguration);
            Parameter.RequiresNotNull(currentConfigurations);
            // The device is reached through the first entry's camera, so the list must hold at
            // least one entry.
            Parameter.Requires(currentConfigurations.Any(), "current configurations cannot be empty");

            Func<CameraConfiguration, CameraConfiguration> toCurrentConfigurations = null;
            // Only this camera's address and credentials are used to set and list storage; the
            // other entries get the result through the loop below.
            var camera = currentConfigurations.First().Camera;
            // Stays Unknown unless the storage error branch below or GetStorageStatus in the loop
            // assigns it.
            var storageStatus = StorageStatus.Unknown;
            StorageConfiguration storage;
            IList<StorageConfiguration> storageConfigurations;

            try
            {
                // Storage is listed after it has been set, so the list is read after the change
                // has been applied.
                storage = await this.SetDeviceStorageConfigurationAsync(storageConfiguration, camera);
                storageConfigurations = await this.storageConfigurationService.RetrieveStorageConfigurationsAsync(camera,
                    CancellationToken.None);
            }
            catch (StorageConfigurationException e)
            {
                // The error status follows the requested storage, not the current one; a request
                // that is neither a network share nor an SD card leaves storageStatus at Unknown.
                if (storageConfiguration.IsNetworkShare)
                {
                    storageStatus = StorageStatus.NetworkShareError;
                }
                else if (storageConfiguration.IsSDCard)
                {
                    storageStatus = StorageStatus.SDCardError;
                }

                Log.Warn("Storage error for camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);

                // The configuration status is set to Ok here and only the storage status carries
                // the failure.
                toCurrentConfigurations = c => CameraConfigurationBuilder.BuildCameraConfiguration(c, ConfigurationStatus.Ok, storageStatus);

                // ToList runs the lambda at once, while storageStatus still holds the value set
                // just above.
                return currentConfigurations.Select(toCurrentConfigurations).ToList();
            }
            catch (VapixException e)
            {
                // GetConfigurationStatus picks NoContact, InvalidCredentials or Error from the
                // exception's runtime type; storageStatus is still Unknown at this point.
                toCurrentConfigurations = c => CameraConfigurationBuilder.BuildCameraConfiguration(c, GetConfigurationStatus(e), storageStatus);

                Log.Warn("Exception for camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);

                return currentConfigurations.Select(toCurrentConfigurations).ToList();
            }

            // Collected one entry per input configuration, in input order, for the builder.
            var configurations = new List<ConfigurationInfo>();
            // Each entry's camera calls are awaited in turn, so cameras are contacted one after
            // another and not in parallel.
            foreach (var configuration in currentConfigurations)
            {
                var current = configuration.Camera;
                // Per-entry defaults: if an exception occurs, recordConfigurationInfo and
                // selectedStorage stay null and oldestRecording stays unset, and the code after
                // the try fills in what the builder needs.
                var status = ConfigurationStatus.Ok;
                RecordConfigurationInfo recordConfigurationInfo = null;
                StorageConfiguration selectedStorage = null;
                DateTime? oldestRecording = null;

                try
                {
                    // The record rules are moved to the new disk first, so the record
                    // configuration read next is taken after the change.
                    await this.UpdateCameraStorageConfigurationAsync(storage, configuration);
                    recordConfigurationInfo = await this.GetRecordingConfigurationAsync(current, configuration.IsMultiplePortDevice,
                        configuration.IsMultipleViewDevice);

                    // The selected storage is the listed one whose DiskId equals the continuous
                    // rule's StorageId; the list is the one fetched once before the loop.
                    selectedStorage = GetSelectedStorageConfiguration(storageConfigurations, recordConfigurationInfo);
                    storageStatus = GetStorageStatus(selectedStorage);
                    // The oldest recording is looked up only on a usable disk; error, NoStorage
                    // and Unknown states skip the call.
                    var isStorageAvailable = storageStatus == StorageStatus.NetworkShare || storageStatus == StorageStatus.SDCard;
                    if (isStorageAvailable && selectedStorage != null)
                    {
                        oldestRecording = await this.GetOldestRecordingAsync(current, configuration.IsMultiplePortDevice,
                            selectedStorage.DiskId);
                    }
                }
                catch (NoContactException e)
                {
                    // A NoContactException that wraps an HTTP 400 protocol error is handled as a
                    // storage fault. The storage status becomes an error and the configuration
                    // status stays Ok.
                    if (IsCameraDatabaseWriteError(e))
                    {
                        Log.Warn("Storage error probably because of camera database write error");
                        // If the failure came before a storage was selected, selectedStorage is
                        // null and NetworkShareError is chosen.
                        storageStatus = selectedStorage != null && selectedStorage.IsSDCard ? StorageStatus.SDCardError : StorageStatus.NetworkShareError;
                    }
                    else
                    {
                        //Throwing this here means the whole page will be offline. We dont want this to happen if there is a storage issue on one camera
                        status = ConfigurationStatus.NoContact;
                        Log.Warn("No contact on camera {0}, video source {1}, getting configuration, {2}", current.SerialNumber,
                        current.VideoSourceIndex, e);
                    }
                }
                catch (InvalidCredentialsException e)
                {
                    status = ConfigurationStatus.InvalidCredentials;

                    Log.Warn("Invalid credentials camera {0}, video source {1}, setting storage configuration: {2}",
                        current.SerialNumber, current.VideoSourceIndex, e);
                }
                catch (VapixException e)
                {
                    status = ConfigurationStatus.Error;

                    Log.Warn("Unknown error {0}, video source {1}, setting storage configuration: {2}", current.SerialNumber,
                        current.VideoSourceIndex, e);
                }
                catch (UpgradeStreamProfilesAndActionRulesException e)
                {
                    // Marks only this entry as needing an update; the loop goes on with the next
                    // entry.
                    status = ConfigurationStatus.ConfigurationNeedsUpdate;

                    Log.Warn("Couldn't update Action rules and stream profiles. Camera {0}, video source {1}. {2}",
                        current.SerialNumber, current.VideoSourceIndex, e);
                }
                catch (RepairableConfigurationException e)
                {
                    // RepairableConfigurationException is thrown when the continuous or the motion
                    // rule is missing from the record configuration read.
                    status = ConfigurationStatus.ConfigurationError;

                    Log.Warn("Configuration error for camera {0}, video source {1}, getting configuration, {2}", current.SerialNumber,
                        current.VideoSourceIndex, e);
                }
                // storageStatus is declared outside the loop. It holds the value this iteration's
                // GetStorageStatus produced, or, when an exception came first, whatever value the
                // variable already held.
                var storageInfo = new StorageConfigurationInfo(storageStatus, storageConfigurations, selectedStorage,
                    oldestRecording);
                // CreateCameraConfigurationInfo copies the capability fields from the stored
                // configuration instead of reading them from the camera again; audio status and
                // stream profiles are also carried over unchanged.
                var configInfo = new ConfigurationInfo(current, status, CreateCameraConfigurationInfo(configuration),
                    recordConfigurationInfo ?? new RecordConfigurationInfo(null, null), storageInfo, configuration.CameraAudioStatus,
                    configuration.StreamProfiles);
                configurations.Add(configInfo);
            }
            // The builder receives one ConfigurationInfo per input configuration, each with its
            // own status.
            return this.cameraConfigurationBuilder.BuildCameraConfigurations(configurations);
        }

        /// <summary>
        /// Writes each stream profile to the device and rebuilds the stored configuration with the
        /// resulting status and the requested profiles.
        /// </summary>
        public async Task<CameraConfiguration> SetStreamProfilesAsync(IEnumerable<StreamProfile> streamProfiles,
            CameraConfiguration storedConfiguration)
        {
            Parameter.RequiresNotNull(streamProfiles);
            Parameter.RequiresNotNull(storedConfiguration);

            // ToVapixDevice is given only the camera, so no multi-port or multi-view flag or video
            // source index goes into this call.
            var vapixDevice = CameraConvert.ToVapixDevice(storedConfiguration.Camera);
            var status = await this.UpdateStreamProfilesOnCameraAsync(vapixDevice, streamProfiles);

            // The requested profiles go into the result even when the status is not Ok, including
            // when only some of them were written before a failure.
            return CameraConfigurationBuilder.BuildCameraConfiguration(storedConfiguration, status, streamProfiles);
        }

        /// <summary>
        /// Builds the video source the same way as GetOrAddDefaultMotionDetectionWindowAsync;
        /// failures are not mapped and reach the caller.
        /// </summary>
        public Task RemoveDefaultMotionDetectionWindowAsync(CameraConfiguration cameraConfiguration, MotionDetectionWindow window)
        {
            Parameter.RequiresNotNull(cameraConfiguration, "cameraConfiguration");
            Parameter.RequiresNotNull(window, "window");

            var vapixVideoSource = new VapixVideoSource(cameraConfiguration.Camera.Address, cameraConfiguration.Camera.Port,
                cameraConfiguration.Camera.Credentials, cameraConfiguration.Camera.VideoSourceIndex,
                cameraConfiguration.IsMultiplePortDevice, VapixSecurityMode.Http);

            return this.motionDetectionService.RemoveMotionDetectionWindowAsync(vapixVideoSource, window, CancellationToken.None);
        }

        /// <summary>
        /// Enables or disables audio and builds the result from the requested flag, so the reported
        /// audio status comes from enableAudio and is not read back from the camera.
        /// </summary>
        public Task<CameraConfiguration> SetAudioAsync(bool enableAudio, CameraConfiguration currentConfiguration)
        {
            Parameter.RequiresNotNull(currentConfiguration, "currentConfiguration");

            // The handlers below capture this variable and overwrite it; the Then continuation
            // reads it when it builds the configuration.
            var status = ConfigurationStatus.Ok;
            var camera = currentConfiguration.Camera;
            
            return this.audioConfigurationService.SetAudioAsync(camera, enableAudio, CancellationToken.None)
                             .Catch().Exception<NoContactException>(e =>
                             {
                                 status = ConfigurationStatus.NoContact;
                                 Log.Warn("No contact on camera {0}, video source {1}, setting audio, {2}", camera.SerialNumber,
                                 camera.VideoSourceIndex, e);
                             })
                             .Catch().Exception<InvalidCredentialsException>(e =>
                             {
                                 status = ConfigurationStatus.InvalidCredentials;
                                 Log.Warn("Invalid credentials on camera {0}, video source {1}, setting audio, {2}", camera.SerialNumber,
                                 camera.VideoSourceIndex, e);
                             })
                             .Catch().Exception<VapixProtocolException>(e =>
                             {
                                 status = ConfigurationStatus.Error;
                                 Log.Warn("Unknown error {0}, video source {1}, setting audio, {2}", camera.SerialNumber,
                                 camera.VideoSourceIndex, e);
                             })
                             .Then(() => this.cameraConfigurationBuilder.BuildCameraConfiguration(status,
                                 enableAudio
                                      ? CameraAudioStatus.Enabled
                                      : CameraAudioStatus.Disabled,
                                 currentConfiguration));
        }

        /// <summary>
        /// IsStorageUpdated is always false on this path; storage is changed through
        /// SetStorageConfigurationAsync instead.
        /// </summary>
        private static ScheduledRecordParameters BuildScheduleRecordParameters(CameraRecordConfiguration cameraRecordConfiguration,
            UpdateStreamProfileParameters streamProfileParameters, ScheduledRecordConfiguration scheduledRecordConfiguration)
        {
            return new ScheduledRecordParameters
            {
                HasLowSwitchChanged = streamProfileParameters.IsSwitchingLowActionRuleOnOrOff,
                IsMultistreamingEnabled = streamProfileParameters.IsMultistreamingEnabled,
                IsStorageUpdated = false,
                MotionDetectionWindow = cameraRecordConfiguration.MotionDetectionWindow,
                ScheduledRecordConfiguration = scheduledRecordConfiguration,
                VapixDevice = streamProfileParameters.VapixCamera
            };
        }

        /// <summary>
        /// Copies the schedule-related fields and keeps only the stream profile's name.
        /// </summary>
        private static ScheduledRecordConfiguration BuildScheduledRecordConfiguration(CameraRecordConfiguration cameraRecordConfiguration)
        {
            return new ScheduledRecordConfiguration(cameraRecordConfiguration.RecordingType, cameraRecordConfiguration.StorageId,
                cameraRecordConfiguration.IsEnabled, cameraRecordConfiguration.StreamProfile.Name, cameraRecordConfiguration.ActiveScheduleIds,
                cameraRecordConfiguration.PreBuffer, cameraRecordConfiguration.PostBuffer, cameraRecordConfiguration.ConditionDescriptions);
        }

        /// <summary>
        /// Example: a NoContactException gives NoContact, an InvalidCredentialsException gives
        /// InvalidCredentials, and any other VapixException gives Error.
        /// </summary>
        private static ConfigurationStatus GetConfigurationStatus(VapixException e)
        {
            if (e is NoContactException)
            {
                return ConfigurationStatus.NoContact;
            }

            if (e is InvalidCredentialsException)
            {
                return ConfigurationStatus.InvalidCredentials;
            }

            return ConfigurationStatus.Error;
        }

        /// <summary>
        /// Collects every part of a video source's configuration in one try block. Each local
        /// starts at a neutral default, and the first failure stops the remaining steps, so the
        /// later parts keep their defaults. For example, a missing motion rule throws from the
        /// record step and gives ConfigurationError, an empty storage list, Unknown storage and no
        /// stream profiles. The capabilities and audio status already read are kept.
        /// </summary>
        private async Task<ConfigurationInfo> GetConfigurationInfoAsync(Camera camera)
        {
            var cameraConfiguration = null as CameraConfigurationInfo;
            var cameraAudioStatus = CameraAudioStatus.Unknown;
            var recordConfiguration = null as RecordConfigurationInfo;
            IList<StorageConfiguration> storageConfigurations = new List<StorageConfiguration>();
            var selectedStorage = null as StorageConfiguration;
            var storageStatus = StorageStatus.Unknown;
            var oldestRecording = null as DateTime?;
            var status = ConfigurationStatus.Ok;
            // Stays empty unless the final step of the try block is reached.
            var streamProfiles = Enumerable.Empty<StreamProfile>();

            try
            {
                // Capabilities come first because their multi-port and multi-view flags are needed
                // to build the VAPIX camera for the record, oldest-recording and stream profile
                // calls.
                cameraConfiguration = await this.GetCameraCapabilitiesInfoAsync(camera);
                cameraAudioStatus = await this.audioConfigurationService.GetAudioStatusAsync(camera, CancellationToken.None);
                recordConfiguration = await this.GetRecordingConfigurationAsync(camera, cameraConfiguration.IsMultiplePortDevice,
                    cameraConfiguration.IsMultipleViewDevice);
                // The storage list is read for the whole device, whichever disk the record rules
                // use.
                storageConfigurations = await this.storageConfigurationService.RetrieveStorageConfigurationsAsync(camera,
                    CancellationToken.None);
                selectedStorage = GetSelectedStorageConfiguration(storageConfigurations, recordConfiguration);

                // GetStorageStatus gives NoStorage when nothing matched, for example when the
                // continuous rule names a disk that is not in the list.
                storageStatus = GetStorageStatus(selectedStorage);
                var isStorageAvailable = storageStatus == StorageStatus.NetworkShare || storageStatus == StorageStatus.SDCard;
                if (isStorageAvailable && selectedStorage != null)
                {
                    // A write error during the recording search only lowers the storage status.
                    // Any other NoContactException is rethrown to the outer handler, which marks
                    // the whole configuration NoContact and skips the stream profile read.
                    try
                    {
                        oldestRecording = await this.GetOldestRecordingAsync(camera, cameraConfiguration.IsMultiplePortDevice,
                        selectedStorage.DiskId);
                    }
                    catch (NoContactException e)
                    {
                        if (IsCameraDatabaseWriteError(e))
                        {
                            Log.Warn("Storage error probably because of camera database write error");
                            storageStatus = selectedStorage.IsSDCard ? StorageStatus.SDCardError : StorageStatus.NetworkShareError;
                        }
                        else
                        {
                            // A bare throw keeps the original stack trace for the outer catch.
                            throw;
                        }
                    }
                }

                var vapixCamera = CameraConvert.ToVapixCamera(camera, cameraConfiguration.IsMultiplePortDevice, cameraConfiguration.IsMultipleViewDevice);
                // Read last, so any earlier failure leaves streamProfiles as the empty sequence.
                streamProfiles = await this.streamProfileService.GetHighAndLowStreamProfilesAsync(vapixCamera, CancellationToken.None);
            }
            catch (StorageConfigurationException e)
            {
                // A storage failure resets the storage status to Unknown, even if an earlier step
                // had already set it, and leaves the configuration status at Ok.
                storageStatus = StorageStatus.Unknown;
                Log.Warn("Storage error for camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (RepairableConfigurationException e)
            {
                status = ConfigurationStatus.ConfigurationError;

                Log.Warn("Configuration error for camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (NoContactException e)
            {
                status = ConfigurationStatus.NoContact;

                Log.Warn("No contact on camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (InvalidCredentialsException e)
            {
                status = ConfigurationStatus.InvalidCredentials;

                Log.Warn("Invalid credentials on camera {0}, video source {1}, getting configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (VapixException e)
            {
                status = ConfigurationStatus.Error;

                Log.Warn("Unknown error {0}, video source {1}, getting camera configuration, {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (CameraRemovedException e)
            {
                // A removed camera is reported with the same Error status as an unknown VAPIX
                // failure.
                status = ConfigurationStatus.Error;

                Log.Warn("Camera removed {0}, video source {1}, getting camera configuration {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            catch (UpgradeStreamProfilesAndActionRulesException e)
            {
                status = ConfigurationStatus.ConfigurationNeedsUpdate;
                Log.Warn("Couldn't update Action rules and stream profiles. Camera {0}, video source {1}. {2}", camera.SerialNumber,
                    camera.VideoSourceIndex, e);
            }
            // Fallbacks for parts that a failure left unset, so the builder always receives
            // capability, record and storage objects. Unknown capabilities are given as an empty
            // resolution list with every flag false.
            if (cameraConfiguration == null)
            {
                cameraConfiguration = new CameraConfigurationInfo(null, null, new List<Resolution>(), false, false, false, false, false);
            }
            if (recordConfiguration == null)
            {
                recordConfiguration = new RecordConfigurationInfo(null, null);
            }
            // Also covers a storage service that returned null instead of throwing.
            if (storageConfigurations == null)
            {
                storageConfigurations = new List<StorageConfiguration>();
            }

            var storageInformation = new StorageConfigurationInfo(storageStatus, storageConfigurations, selectedStorage, oldestRecording);
            return new ConfigurationInfo(camera, status, cameraConfiguration, recordConfiguration, storageInformation, cameraAudioStatus,
                streamProfiles);
        }

        /// <summary>
        /// Capabilities are looked up by camera Id, while model name, firmware version and rotation
        /// come from three device parameters. The NameValueCollection indexer returns null for a
        /// name the camera did not send back, and IsRotationSupported treats null as unsupported.
        /// </summary>
        private async Task<CameraConfigurationInfo> GetCameraCapabilitiesInfoAsync(Camera camera)
        {
            var capabilities = await this.capabilitiesService.GetCapabilitiesAsync(camera.Id);
            var parameters = await this.GetCameraParametersAsync(camera);

            return new CameraConfigurationInfo(parameters[Brand.ProdShortName], parameters[Properties.Firmware.Version],
                capabilities.Resolutions, capabilities.IsMultiplePortDevice, capabilities.HasMultipleViews, capabilities.HasPirSupport,
                capabilities.HasApplicationSupport, IsRotationSupported(parameters[Properties.Image.Rotation]));
        }

        private async Task<System.Collections.Specialized.NameValueCollection> GetCameraParametersAsync(Camera camera)
        {
            // The parameters are read from the device as a whole, with no video source index,
            // always over HTTP.
            var vapixDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials, VapixSecurityMode.Http);
            var parameters = new[] { Properties.Firmware.Version, Brand.ProdShortName, Properties.Image.Rotation };

            return await this.paramClient.GetParametersAsync(vapixDevice, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Example: null, whitespace or a value equal to RotationNotSupported gives false; any
        /// other non-blank value, such as "90", gives true.
        /// </summary>
        private static bool IsRotationSupported(string rotation)
        {
            return !string.IsNullOrWhiteSpace(rotation) && rotation != RotationNotSupported;
        }

        /// <summary>
        /// Returns an empty RecordConfigurationInfo when the camera has no record configurations at
        /// all. It throws RepairableConfigurationException when some exist but the continuous or
        /// the motion one is missing. Continuous is checked first, so with both missing the message
        /// names the continuous rule.
        /// </summary>
        private async Task<RecordConfigurationInfo> GetRecordingConfigurationAsync(Camera camera, bool isMultiPortDevice,
            bool isMultiViewDevice)
        {
            var vapixCamera = CameraConvert.ToVapixCamera(camera, isMultiPortDevice, isMultiViewDevice);
            var result = await this.recordConfigurationService.GetCameraRecordConfigurationAsync(vapixCamera, CancellationToken.None);

            if (result.Any())
            {
                var continuous = GetContinuousRecordingConfiguration(result);
                var @event = GetMotionRecordingConfiguration(result);
                return new RecordConfigurationInfo(continuous, @event);
            }
            return new RecordConfigurationInfo(null, null);
        }

        private static CameraRecordConfiguration GetMotionRecordingConfiguration(IEnumerable<CameraRecordConfiguration> result)
        {
            // The first configuration whose type is any of the four motion-like triggers counts as
            // the motion rule; when several match, their order in the result decides.
            var configuration = result.FirstOrDefault(
                recConf => recConf.RecordingType == RecordingType.VideoMotion ||
                           recConf.RecordingType == RecordingType.PirMotion ||
                           recConf.RecordingType == RecordingType.CustomTrigger ||
                           recConf.RecordingType == RecordingType.EnhancedVideoMotion);

            if (configuration == null)
            {
                throw new RepairableConfigurationException("Motion action rule is missing");
            }
            return configuration;
        }

        private static CameraRecordConfiguration GetContinuousRecordingConfiguration(IEnumerable<CameraRecordConfiguration> result)
        {
            var configuration = result.FirstOrDefault(recConf => recConf.RecordingType == RecordingType.Continuous);
            if (configuration == null)
            {
                throw new RepairableConfigurationException("Continuous action rule is missing");
            }
            return configuration;
        }

        /// <summary>
        /// Takes the target disk from the new storage, and the current continuous and motion rules
        /// and device flags from the stored configuration.
        /// </summary>
        private Task UpdateCameraStorageConfigurationAsync(StorageConfiguration storageConfiguration, CameraConfiguration configuration)
        {
            var camera = configuration.Camera;

            return this.UpdateStorageInRecordConfigurationAsync(storageConfiguration.DiskId, configuration.ContinuousRecordConfiguration,
                configuration.MotionRecordConfiguration, configuration.IsMultiplePortDevice, configuration.IsMultipleViewDevice, camera);
        }

        /// <summary>
        /// Example: continuous on disk A, motion on disk B, target B — only the continuous rule is
        /// rewritten with StorageId B and sent. If both stored rules are null, the stream profile
        /// and action rule installation runs for the disk instead of an update.
        /// </summary>
        private Task UpdateStorageInRecordConfigurationAsync(string diskId, CameraRecordConfiguration currentContinuous,
            CameraRecordConfiguration currentMotion, bool isMultiplePortDevice, bool isMultipleViewDevice, Camera camera)
        {
            if ((currentContinuous != null) || (currentMotion != null))
            {
                var configurations = new List<CameraRecordConfiguration>();
                if (currentContinuous != null && currentContinuous.StorageId != diskId)
                {
                    // Every field is copied from the current rule except StorageId, which becomes
                    // diskId.
                    configurations.Add(new CameraRecordConfiguration(currentContinuous.RecordingType, currentContinuous.StreamProfile,
                              diskId, currentContinuous.IsEnabled, currentContinuous.Schedules,
                              currentContinuous.MotionDetectionWindow,
                              currentContinuous.ActiveScheduleIds, currentContinuous.PreBuffer, currentContinuous.PostBuffer,
                              currentContinuous.ConditionDescriptions, currentContinuous.EnabledActionRuleNames));
                }
                if (currentMotion != null && currentMotion.StorageId != diskId)
                {
                    configurations.Add(new CameraRecordConfiguration(currentMotion.RecordingType, currentMotion.StreamProfile,
                              diskId, currentMotion.IsEnabled, currentMotion.Schedules,
                              currentMotion.MotionDetectionWindow,
                              currentMotion.ActiveScheduleIds, currentMotion.PreBuffer, currentMotion.PostBuffer,
                              currentMotion.ConditionDescriptions, currentMotion.EnabledActionRuleNames));
                }
                // When both rules already use diskId, nothing is sent to the camera.
                if (configurations.Any())
                {
                    var vapixCamera = CameraConvert.ToVapixCamera(camera, isMultiplePortDevice, isMultipleViewDevice);
                    return this.recordConfigurationService.SetCameraRecordConfigurationsAsync(vapixCamera, configurations);
                }
                return TaskBuilder.FromIsCompleted();
            }

            return this.streamProfileActionRuleInstallation.InstallAsync(
                CameraConvert.ToVapixCamera(camera, isMultiplePortDevice, isMultipleViewDevice), diskId);
        }

        /// <summary>
        /// Only the continuous rule decides the selection and the motion rule's StorageId is not
        /// consulted; a null continuous rule, or no listed disk with a matching DiskId, gives null.
        /// </summary>
        private static StorageConfiguration GetSelectedStorageConfiguration(IEnumerable<StorageConfiguration> configurations,
            RecordConfigurationInfo recordInfo)
        {
            var recordConfig = recordInfo.ContinuousRecordConfiguration;
            return recordConfig != null ? configurations.FirstOrDefault(storage => storage.DiskId == recordConfig.StorageId) : null;
        }

        /// <summary>
        /// IsSDCard is tested before IsNetworkShare, so a configuration flagged as both is judged
        /// by the SD card rules; a configuration that is neither gives Unknown.
        /// </summary>
        private static StorageStatus GetStorageStatus(StorageConfiguration configuration)
        {
            if (configuration == null || configuration.Disk == null)
            {
                return StorageStatus.NoStorage;
            }
            var disk = configuration.Disk;
            if (configuration.IsSDCard)
            {
                // SD cards also need the Ext4 file system. For example, a connected, writable card
                // with another file system gives SDCardError, and the warning below does not
                // report the file system.
                if (disk.Status == DiskConnectionStatus.Connected && disk.FileSystem == DiskFileSystem.Ext4 &&
                    !configuration.Disk.IsDiskFull && !configuration.Disk.IsDiskLocked && !configuration.Disk.IsDiskReadOnly)
                {
                    return StorageStatus.SDCard;
                }

                Log.Warn("SD Storage error ConnectionStatus:{0}, IsFull:{1}, IsLocked:{2}, IsReadonly:{3}", disk.Status,
                    disk.IsDiskFull, disk.IsDiskLocked, disk.IsDiskReadOnly);
                return StorageStatus.SDCardError;
            }

            if (configuration.IsNetworkShare)
            {
                // Network shares need the same connection and writability checks as SD cards, but
                // no file system check.
                if (disk.Status == DiskConnectionStatus.Connected && !configuration.Disk.IsDiskFull && !configuration.Disk.IsDiskLocked &&
                    !configuration.Disk.IsDiskReadOnly)
                {
                    return StorageStatus.NetworkShare;
                }

                Log.Warn("Share storage error ConnectionStatus:{0}, IsFull:{1}, IsLocked:{2}, IsReadonly:{3}", disk.Status,
                    disk.IsDiskFull, disk.IsDiskLocked, disk.IsDiskReadOnly);
                return StorageStatus.NetworkShareError;
            }
            return StorageStatus.Unknown;
        }

        /// <summary>
        /// Searches the recordings on the given disk for this video source and returns the start
        /// time of the first one returned, or null when the search finds none.
        /// </summary>
        private async Task<DateTime?> GetOldestRecordingAsync(Camera camera, bool isMultiplePortDevice, string diskId)
        {
            var videoSource = new VapixVideoSource(camera.Address, camera.Port, camera.Credentials, camera.VideoSourceIndex,
                isMultiplePortDevice, VapixSecurityMode.Http);
            var option = new SearchOptions(null, null, diskId, 1, null, true);
            var recordings = await this.recordingClient.ListRecordingsAsync(videoSource, option, CancellationToken.None);
            var result = recordings.FirstOrDefault();
            return result != null ? result.StartTime : (DateTime?)null;
        }

        private async Task<StorageConfiguration> SetDeviceStorageConfigurationAsync(StorageConfiguration storageConfiguration, Camera camera)
        {
            var storage = await this.storageConfigurationService.SetStorageConfigurationAsync(storageConfiguration, camera);
            // The status indicator gets the DiskId returned by the storage service, so the set
            // call has to finish first; if the set call throws, the indicator is left unchanged.
            await this.statusInstallation.ChangeStatusIndicatorStorageAsync(camera.Address, camera.Port, camera.Credentials, storage.DiskId);
            return storage;
        }

        /// <summary>
        /// Returns true only when the inner exception is a WebException with status ProtocolError
        /// and an HTTP 400 response. A missing response, any other status or any other code gives
        /// false.
        /// </summary>
        private static bool IsCameraDatabaseWriteError(NoContactException e)
        {
            if (e.InnerException is WebException)
            {
                var webEx = (WebException)e.InnerException;
                var response = webEx.Response as HttpWebResponse;
                if (response != null && webEx.Status == WebExceptionStatus.ProtocolError && response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Profiles are written one at a time in sequence order. The first failure stops the loop,
        /// so earlier profiles stay written and later ones are not sent.
        /// </summary>
        private async Task<ConfigurationStatus> UpdateStreamProfilesOnCameraAsync(VapixDevice device,
            IEnumerable<StreamProfile> streamProfiles)
        {
            try
            {
                foreach (var streamProfile in streamProfiles)
                {
                    await this.streamProfileService.UpdateStreamProfileAsync(device, streamProfile, CancellationToken.None);
                }
            }
            catch (NoContactException e)
            {
                Log.Warn("No contact exception for camera {0} while setting stream profiles. {1}", device.Address, e);
                return ConfigurationStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Invalid credentials for camera {0} while setting stream profiles. {1}", device.Address, e);
                return ConfigurationStatus.InvalidCredentials;
            }
            catch (VapixException e)
            {
                Log.Warn("Unknown error on camera {0} while setting stream profiles. {1}", device.Address, e);
                return ConfigurationStatus.Error;
            }
            return ConfigurationStatus.Ok;
        }

        /// <summary>
        /// Rebuilds the capability info from the stored configuration, so the storage path does not
        /// read capabilities and parameters from the camera again.
        /// </summary>
        private static CameraConfigurationInfo CreateCameraConfigurationInfo(CameraConfiguration configuration)
        {
            return new CameraConfigurationInfo(configuration.ModelName, configuration.FirmwareVersion,
                configuration.Resolutions, configuration.IsMultiplePortDevice, configuration.IsMultipleViewDevice,
                configuration.HasPirSupport, configuration.HasApplicationSupport, configuration.IsRotationSupported);
        }
    }
}
