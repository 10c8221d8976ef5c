/*
 * Sets a camera's capture frequency during installation, using the geo id of the current location.
 * It builds a VapixDevice from the camera's address, port and credentials and hands it to
 * ICaptureFrequencyService. A VapixException raised by that work is rethrown as a
 * CameraInstallException, with the original exception kept as the inner exception so the installer
 * sees one failure type for this step.
 */
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using System.Threading.Tasks;
using Services.Components.ImageConfiguration;
using Services.Components.OS;

namespace Services.Components.InstallCameras.Private
{
    internal class CaptureFrequencyInstallation : ICaptureFrequencyInstallation
    {
        private readonly ICaptureFrequencyService captureFrequencyService;
        private readonly ILocationService locationService;

        public CaptureFrequencyInstallation(ICaptureFrequencyService captureFrequencyService, ILocationService locationService)
        {
            this.captureFrequencyService = captureFrequencyService;
            this.locationService = locationService;
        }

        public Task InstallCaptureFrequencyAsync(InstallCamera camera)
        {
            Log.Info("Preparing to set capture frequency for location: {0} on camera {1}", locationService.GetCurrentLocation(), camera);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            return captureFrequencyService
                .SetCaptureFrequencyAsync(device, locationService.GetCurrentLocation())
                .Catch()
                .ExceptionAndThrow<VapixException>(e => { throw new CameraInstallException("Failed to set up capture frequency.", e); });
        }
    }
}
