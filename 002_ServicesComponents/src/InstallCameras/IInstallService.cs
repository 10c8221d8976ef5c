namespace Services.Components.InstallCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix.Disks;
    using Telvonex.Web.Firmware;
    using Telvonex.Web.Firmware.Exceptions;

    /// <summary>
    ///     The members of <see cref="InstallService" />.
    /// </summary>
    public interface IInstallService
    {
        /// <summary>Install cameras.</summary>
        Task<InstallResult> InstallCamerasAsync(IEnumerable<InstallCamera> cameras, string password, IEnumerable<Product> modelFirmwareList, Action<InstallationStatus, InstallCamera> installationStatus, CancellationToken skipDownloadToken);
    }
}
