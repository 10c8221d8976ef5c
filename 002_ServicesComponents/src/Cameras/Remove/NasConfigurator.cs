/*
 * Decorates another removal operation: it passes the camera and token straight through and turns
 * network, Vapix and null-reference failures into a logged false result instead of an exception.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;

namespace Services.Components.Cameras.Remove {
    internal class NasConfigurator : INasConfigurator, IRemoveCameraOperation {
        private readonly IRemoveCameraOperation removeCameraOperation;
        public NasConfigurator(IRemoveCameraOperation removeCameraOperation) {
            this.removeCameraOperation = removeCameraOperation;
        }

        #region IRemoveCameraOperation Members

        public async Task<bool> RemoveAsync(Camera cameraToRemove, CancellationToken ct) {
            Log.Info("Removing camera {0} from site and re-configuring connected NAS.", cameraToRemove);
            string message;

            try {
                // Awaiting here lets exceptions from the asynchronous inner removal reach the
                // catch blocks below; other exception types still propagate.
                return await this.removeCameraOperation.RemoveAsync(cameraToRemove, ct);
            }
            catch (WebException e) {
                Log.Warn("Failed to contact NAS. {0}", e);
            }
            catch (VapixException e) {
                message = string.Format(CultureInfo.InvariantCulture,
                    "Failed to unmount or unbind a network share from camera {0}:{1} Error {2}.",
                    cameraToRemove.Address, cameraToRemove.Port, e);
                Log.Warn(message);
            }
            catch (NullReferenceException e) {
                Log.Warn("Network share was not found. {0}", e);
            }
            // Reached only after one of the three caught failures.
            return false;
        }

        #endregion
    }
}
