namespace Services.Components.InstallCameras
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.FirmwareUpgrade;
    using Telvonex.Vapix.Maintenance;
    using Telvonex.Web;
    using Telvonex.Web.Firmware;
    using Services.Components.Firmware;
    using Services.Components.InternetAccess.OAuth;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     Upgrades an installing camera to the newest released firmware of its model.
    /// </summary>
    public interface IFirmwareInstallation
    {
        /// <summary>
        /// Download latest firmware for a product and upload it to its camera.
        /// </summary>
        Task InstallFirmwareAsync(InstallCamera device, Product productFirmware, Action<InstallationStatus, InstallCamera> reportStatus, CancellationToken ct);
    }
}
