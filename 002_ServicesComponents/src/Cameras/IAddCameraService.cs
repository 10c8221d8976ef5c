/*
 * Contract that adds a batch of addable cameras, either directly or asynchronously together with
 * an internet site update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras
{
    public interface IAddCameraService
    {
        void AddCameras(IEnumerable<AddableCamera> cameras);
        Task AddCamerasAndUpdateInternetSiteAsync(IEnumerable<AddableCamera> cameras);
    }
}
