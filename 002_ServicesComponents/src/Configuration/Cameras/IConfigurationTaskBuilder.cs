namespace Services.Components.Configuration.Cameras
{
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
    using Services.Components.Configuration.Cameras.Private;

    /// <summary>
    ///     The members of <see cref="ConfigurationTaskBuilder" />.
    /// </summary>
    public interface IConfigurationTaskBuilder
    {
        /// <summary>Get camera configuration.</summary>
        Task<CameraConfiguration> GetCameraConfigurationAsync(Camera camera);

        /// <summary>Get or add default motion detection window.</summary>
        Task<MotionDetectionWindow> GetOrAddDefaultMotionDetectionWindowAsync(CameraConfiguration cameraConfiguration);

        /// <summary>Set camera record configuration.</summary>
        Task<CameraConfiguration> SetCameraRecordConfigurationAsync(CameraRecordConfiguration cameraRecordConfiguration, CameraConfiguration storedCameraConfiguration);

        /// <summary>Set schedule configuration.</summary>
        Task<CameraConfiguration> SetScheduleConfigurationAsync(CameraRecordConfiguration cameraRecordConfiguration, CameraConfiguration storedCameraConfiguration, UpdateStreamProfileParameters streamProfileParameters);

        /// <summary>Set low action rule switch.</summary>
        Task<CameraConfiguration> SetLowActionRuleSwitchAsync(CameraConfiguration storedCameraConfiguration, UpdateStreamProfileParameters streamProfileParameters);

        /// <summary>Set storage configuration.</summary>
        Task<IEnumerable<CameraConfiguration>> SetStorageConfigurationAsync(StorageConfiguration storageConfiguration, IList<CameraConfiguration> currentConfigurations);

        /// <summary>Set stream profiles.</summary>
        Task<CameraConfiguration> SetStreamProfilesAsync(IEnumerable<StreamProfile> streamProfiles, CameraConfiguration storedConfiguration);

        /// <summary>Remove default motion detection window.</summary>
        Task RemoveDefaultMotionDetectionWindowAsync(CameraConfiguration cameraConfiguration, MotionDetectionWindow window);

        /// <summary>Set audio.</summary>
        Task<CameraConfiguration> SetAudioAsync(bool enableAudio, CameraConfiguration currentConfiguration);
    }
}
