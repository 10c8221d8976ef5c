using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.Cameras.Remove
{
    /// <summary>
    /// The options choose how cleanup of associated entities is done after a removal.
    /// </summary>
    public interface IRemoveCameraService
    {
        /// <summary>
        /// Remove a camera asynchronously, options determines how cleanup of associated entities is handled.
        /// </summary>
        Task<bool> RemoveCameraAsync(Camera cameraToRemove, RemoveCameraOptions removeCameraOptions, CancellationToken ct);
    }
}
