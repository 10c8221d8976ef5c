/*
 * Decides whether a discovered serial number may still be added. It compares how many registered
 * cameras share that serial number with the video source count reported for the first of them.
 */
namespace Services.Components.CameraDiscovery.Private
{
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Services.Components.Cameras;
    using Services.Components.CameraCapabilities;

    /// <summary>
    /// CanBeAdded returns true when the device may still be added.
    /// </summary>
    internal class ExistingDeviceFilter : IExistingDeviceFilter
    {
        private readonly ICameraService cameraService;

        private readonly ICapabilitiesService capabilitiesService;

        public ExistingDeviceFilter(ICameraService cameraService, ICapabilitiesService capabilitiesService)
        {
            Parameter.RequiresNotNull(cameraService, "cameraService");
            Parameter.RequiresNotNull(capabilitiesService, "capabilitiesService");

            this.cameraService = cameraService;
            this.capabilitiesService = capabilitiesService;
        }

        public bool CanBeAdded(string serialNumber)
        {
            var existingCameras = this.cameraService.Cameras.Where(c => c.SerialNumber == serialNumber).ToList();
            if (!existingCameras.Any())
            {
                return true;
            }

            var capabilities = this.capabilitiesService.GetCapabilitiesAsync(existingCameras.First().Id);

            // The capabilities task is not awaited, and unless it has already run to completion
            // the device counts as addable. For example, 4 video sources and 2 matching cameras
            // gives true, while 4 and 4 gives false.
            return capabilities.Status != TaskStatus.RanToCompletion || capabilities.Result.VideoSourceCount > existingCameras.Count;
        }
    }
}
