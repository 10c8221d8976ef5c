namespace Services.Components.InstallCameras
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Telvonex.Vapix.Disks;

    using Services.Components.Cameras;

    /// <summary>
    ///     Puts the client's stream profiles and its continuous and motion recording rules on a
    ///     camera.
    /// </summary>
    public interface IStreamProfileActionRuleInstallation
    {
        /// <summary>Sets up the profiles and recording rules of each camera of a group, recording to the disk (none when null).</summary>
        Task InstallAsync(IEnumerable<InstallCamera> camerasSameSerial, Disk disk);

        /// <summary>Sets up the profiles and recording rules of the camera, recording to the disk.</summary>
        Task InstallAsync(VapixCamera camera, string diskId);

        /// <summary>Adds the continuous recording rule, enabled, recording the profile to the storage.</summary>
        Task CreateDefaultContinuousConfigurationAsync(VapixCamera camera, string storageId, string streamProfileName);

        /// <summary>Adds the motion recording rule, disabled, on the PIR sensor when asked or else on the motion window.</summary>
        Task CreateDefaultMotionConfigurationAsync(VapixCamera camera, string storageId, string streamProfileName, bool usePirSensor);
    }
}
