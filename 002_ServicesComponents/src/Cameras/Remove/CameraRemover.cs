/*
 * Removes a camera through the camera service and reports success as an already completed task.
 */
using System;
using System.Threading;
using Telvonex.Core.Logging;
using System.Threading.Tasks;

namespace Services.Components.Cameras.Remove {
    public class CameraRemover : ICameraRemover, IRemoveCameraOperation {
        private readonly ICameraService cameraService;

        public CameraRemover(ICameraService cameraService) {
            this.cameraService = cameraService;
        }

        #region IRemoveCameraOperation Members
        public Task<bool> RemoveAsync(Camera cameraToRemove, CancellationToken ct) {
            Log.Info("Removing camera: " + cameraToRemove);
            // Remove runs synchronously; an InvalidOperationException, logged as a missing camera,
            // yields false, while any other exception reaches the caller.
            try {
                cameraService.Remove(cameraToRemove.Id);
                return Task.FromResult(true);
            }
            catch (InvalidOperationException e) {
                Log.Warn("Error when removing camera. The camera does not exist. {0}", e);
                return Task.FromResult(false);
            }
        }

        #endregion

    }
}
