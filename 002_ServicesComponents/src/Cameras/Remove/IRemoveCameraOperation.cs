using System.Threading;
using System.Threading.Tasks;
using Services.Components.Cameras;

namespace Services.Components.Cameras.Remove
{
    /// <summary>
    /// Awaiting this should not wait on follow-up work.
    /// </summary>
    internal interface IRemoveCameraOperation
    {
        /// <summary>
        /// Remove a camera.
        /// Activities resulting from the removal should use ContinueWith() to not block.
        /// </summary>
        Task<bool> RemoveAsync(Camera cameraToRemove, CancellationToken ct);
    }
}
