/*
 * Singleton-marked contract that returns a camera's capabilities asynchronously by identifier, and
 * accepts whole batches of cameras to add or remove.
 */
using Telvonex.Core.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;
using Services.Components.Cameras;

namespace Services.Components.CameraCapabilities
{
    [SingleInstance]
    public interface ICapabilitiesService
    {
        Task<Capabilities> GetCapabilitiesAsync(CameraId cameraId);
        void RemoveCameras(IEnumerable<Camera> cameras);
        void AddCameras(IEnumerable<Camera> cameras);
    }    
}
