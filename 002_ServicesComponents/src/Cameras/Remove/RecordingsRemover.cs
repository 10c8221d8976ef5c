/*
 * Removes a camera's recordings from its network share, then hands removal on to a wrapped remove
 * operation. RemoveAsync lists the camera's shares and uses the first. It then deletes the camera
 * from the NAS described by the injected NAS info and unmounts and unbinds the share on the
 * camera. Only then does it call the inner operation, whose result it returns.
 */
namespace Services.Components.Cameras.Remove
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Shares;

    using Services.Components.NetworkAttachedStorage;
    using Services.Components.Storage;

    /// <summary>
    /// Wraps another IRemoveCameraOperation, so it forms one layer of the chain that
    /// RemoveOperationDecorator builds.
    /// </summary>
    internal class RecordingsRemover : IRecordingsRemover
    {
        private readonly IRemoveCameraOperation removeCameraOperation;
        private readonly IStorageService storageService;
        private readonly INasService nasService;
        private readonly CameraNasInfo nasInfo;

        public RecordingsRemover(
            INasService nasService,
            IRemoveCameraOperation removeCameraOperation,
            IStorageService storageService,
            CameraNasInfo nasInfo)
        {
            // Only the NAS info is checked for null here; it is later passed unchanged to
            // DeleteCameraFromNasAsync.
            Parameter.RequiresNotNull(nasInfo, "nasInfo");

            this.removeCameraOperation = removeCameraOperation;
            this.storageService = storageService;
            this.nasService = nasService;
            this.nasInfo = nasInfo;
        }

        public async Task<bool> RemoveAsync(Camera cameraToRemove, CancellationToken ct)
        {
            Parameter.RequiresNotNull(cameraToRemove, "cameraToRemove");

            Log.Info("Removing recordings for camera: {0}", cameraToRemove);

            var shares = await this.storageService.ListNetworkSharesAsync(
                cameraToRemove.Address,
                cameraToRemove.Port,
                cameraToRemove.Credentials,
                ct);

            // Only the first share is used; if the camera reports none, the method returns false
            // without touching the NAS or calling the inner operation, so the camera itself is not
            // removed.
            var networkShare = shares.FirstOrDefault();
            if (networkShare == null)
            {
                Log.Warn("No network share found");
                return false;
            }

            await this.nasService.DeleteCameraFromNasAsync(this.nasInfo, ct);

            await this.UnmountNetworkShareAsync(cameraToRemove, networkShare, ct);

            await this.UnbindNetworkShareAsync(cameraToRemove, networkShare, ct);

            return await this.removeCameraOperation.RemoveAsync(cameraToRemove, ct);
        }

        private async Task UnmountNetworkShareAsync(Camera cameraToRemove, NetworkShare networkShare, CancellationToken ct)
        {
            Log.Info("Unmounting network share.");
            try
            {
                await this.storageService.UnmountDiskAsync(
                    cameraToRemove.Address,
                    cameraToRemove.Port,
                    cameraToRemove.Credentials,
                    networkShare.DiskId,
                    ct);
            }
            catch (VapixProtocolException)
            {
                // A VAPIX protocol error from the unmount call is treated as the share already
                // being unmounted, so removal goes on; other exceptions propagate.
                Log.Info("Share is already unmounted.");
            }
        }

        private async Task UnbindNetworkShareAsync(Camera cameraToRemove, NetworkShare networkShare, CancellationToken ct)
        {
            Log.Info("Unbinding network share.");

            // Unlike unmounting, errors here are not caught, so a failed unbind stops removal
            // before the inner operation runs.
            await this.storageService.UnbindNetworkShareAsync(
                cameraToRemove.Address,
                cameraToRemove.Port,
                cameraToRemove.Credentials,
                networkShare.ShareId,
                ct);
        }
    }
}
