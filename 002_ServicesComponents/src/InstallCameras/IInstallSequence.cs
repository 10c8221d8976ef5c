/*
 * Declares the setup run for a group of cameras sharing a serial. It returns CameraResult values
 * and reports progress as InstallationStatus phases through a callback.
 */
namespace Services.Components.InstallCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaStreaming;
    using Telvonex.Vapix.Disks;
    using Telvonex.Web.Firmware;
    using Telvonex.Web.Firmware.Exceptions;

    /// <summary>
    ///     The members of <see cref="InstallSequence" />.
    /// </summary>
    public interface IInstallSequence
    {
        /// <summary>
        /// The callback pairs each phase with the camera it concerns, so one delegate can follow
        /// every camera of the group. The token is passed under the name skipDownloadToken.
        /// </summary>
        Task<IEnumerable<CameraResult>> SetupSequenceAsync(IEnumerable<InstallCamera> camerasSameSerial, string password, Product productFirmware, Action<InstallationStatus, InstallCamera> installationStatus, CancellationToken skipDownloadToken);
    }
}
