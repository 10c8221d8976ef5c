namespace Services.Components.RecordConfiguration
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Services.Components.Cameras;
    using Services.Components.RecordSchedule;
    using Services.Components.StreamProfiles;
    using Services.Components.MotionDetection.Vmd;
    using Services.Components.Configuration.Cameras;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     The members of <see cref="RecordConfigurationService" />.
    /// </summary>
    public interface IRecordConfigurationService
    {
        /// <summary>Get camera record configuration.</summary>
        Task<IEnumerable<CameraRecordConfiguration>> GetCameraRecordConfigurationAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>Set camera record configurations.</summary>
        Task SetCameraRecordConfigurationsAsync(VapixCamera camera, IEnumerable<CameraRecordConfiguration> cameraRecordConfigurations);

        /// <summary>Set camera record configuration.</summary>
        Task SetCameraRecordConfigurationAsync(VapixCamera camera, CameraRecordConfiguration cameraRecordConfiguration, bool isStorageUpdated);
    }
}
