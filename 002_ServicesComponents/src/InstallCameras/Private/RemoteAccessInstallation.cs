/*
 * Installs the remote access ACAP on a camera being set up, unless a camera with the same serial
 * number is already in the site, and then switches UPnP off on it if the install succeeded. The
 * UPnP step is started but not awaited; it is passed to FailOnFaulted, so InstallRemoteAccessAsync
 * can return before UPnP is checked or disabled.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Services.Components.Cameras;
using Services.Components.RemoteAccess;
using Services.Components.RemoteAccess.Acap;

namespace Services.Components.InstallCameras.Private
{
    internal class RemoteAccessInstallation : IRemoteAccessInstallation
    {
        private readonly IAcapInstallService acapInstallService;
        private readonly IUpnpService upnpService;
        private readonly ICameraService cameraService;

        public RemoteAccessInstallation(IAcapInstallService acapInstallService, IUpnpService upnpService, ICameraService cameraService)
        {
            this.acapInstallService = acapInstallService;
            this.upnpService = upnpService;
            this.cameraService = cameraService;
        }

        public async Task InstallRemoteAccessAsync(InstallCamera device, string password, CancellationToken ct)
        {
            if (IsDeviceAlreadyInSite(device))
                return;

            var camera = CameraConvert.ToCamera(device);
            // The caller's token is not passed here, so cancelling does not stop a reinstall once
            // it has started; the token only reaches the later UPnP calls.
            var result = await acapInstallService.ReinstallAcapAsync(camera, password, CancellationToken.None);
            if (result == RemoteAccessInstallationResult.Successfully)
                DisableUpnpAsync(camera, ct).FailOnFaulted();
        }

        private bool IsDeviceAlreadyInSite(InstallCamera device)
        {
            return cameraService.Cameras.Any(siteCamera => siteCamera.SerialNumber.Equals(device.SerialNumber));
        }

        private async Task DisableUpnpAsync(Camera camera, CancellationToken ct)
        {
            // UPnP is queried first, so the disable call is sent only to cameras that report it
            // enabled.
            var isEnabled = await upnpService.IsUpnpEnabledAsync(camera, ct);
            if (isEnabled)
                await upnpService.DisableUpnpAsync(camera, ct);
        }
    }
}
