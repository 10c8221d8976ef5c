/*
 * Declares how camera configurations are built: from configuration info, one or a list at a time,
 * from a status paired with a record setup or an audio status, or empty from a bare camera.
 */
namespace Services.Components.Configuration.Cameras
{
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Services.Components.AudioConfiguration;
    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.StreamProfiles;
    using Services.Components.Configuration.Cameras.Private;

    /// <summary>
    ///     The members of <see cref="CameraConfigurationBuilder" />.
    /// </summary>
    internal interface ICameraConfigurationBuilder
    {
        /// <summary>Build camera configurations.</summary>
        IEnumerable<CameraConfiguration> BuildCameraConfigurations(IList<ConfigurationInfo> configurations);

        /// <summary>Build camera configuration.</summary>
        CameraConfiguration BuildCameraConfiguration(ConfigurationInfo configuration);

        /// <summary>
        /// Gets the existing configuration beside the new status and record setup.
        /// </summary>
        CameraConfiguration BuildCameraConfiguration(ConfigurationStatus status, CameraRecordConfiguration recordConfiguration, CameraConfiguration currentConfiguration);

        /// <summary>
        /// The audio counterpart of the overload above, with the same status and existing
        /// configuration.
        /// </summary>
        CameraConfiguration BuildCameraConfiguration(ConfigurationStatus status, CameraAudioStatus audioStatus, CameraConfiguration currentConfiguration);

        CameraConfiguration BuildEmptyCameraConfiguration(Camera camera);
    }
}
