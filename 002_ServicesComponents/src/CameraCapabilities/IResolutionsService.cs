/*
 * Contract that asynchronously lists resolutions, either for one video source index of a device or
 * for a camera. It clears cached results for one camera, for a set of cameras, or for all cameras
 * except the given ones. The file also declares a four-value tilt orientation enum.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;
using Telvonex.Vapix;
using Services.Components.Cameras;
using Services.Components.StreamProfiles;

namespace Services.Components.CameraCapabilities
{
    public interface IResolutionsService
    {
        Task<IEnumerable<Resolution>> GetResolutionsAsync(VapixDevice device, int videoSourceIndex, System.Threading.CancellationToken ct);
        Task<IEnumerable<Resolution>> GetResolutionsAsync(VapixCamera vapixCamera, System.Threading.CancellationToken ct);
        void ClearCacheExcept(IEnumerable<Camera> exceptions = null);
        void ClearCache(Camera camera);
        void ClearCache(IEnumerable<Camera> cameras);
    }


    public enum TiltOrientation
    {
        NotApplicable,
        Ceiling,
        Desk,
        Wall
    }
}
