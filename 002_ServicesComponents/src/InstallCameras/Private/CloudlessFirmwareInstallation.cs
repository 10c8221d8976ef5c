namespace Services.Components.InstallCameras.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Web.Firmware;

    /// <summary>
    ///     BRIDGE until the cloud issue (11) brings the sign-in token (ITokenCredentialsService.GetCredentials)
    ///     and the firmware download that FirmwareInstallation needs: what it does while no token is
    ///     stored, which is to leave the firmware as it is. Delete this file, and FirmwareInstallation's
    ///     Compile Remove line in the project, when they come in.
    /// </summary>
    internal class CloudlessFirmwareInstallation : IFirmwareInstallation
    {
        public Task InstallFirmwareAsync(InstallCamera device, Product productFirmware, Action<InstallationStatus, InstallCamera> reportStatus, CancellationToken ct)
        {
            Log.Info("No cloud sign-in, firmware of {0} not upgraded", device);
            return TaskBuilder.FromIsCompleted();
        }
    }
}
