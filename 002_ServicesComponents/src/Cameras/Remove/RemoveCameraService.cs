/*
 * Runs a camera removal built from the caller's options and then synchronizes the current site.
 * The decorator wraps the basic remover according to the options, the resulting operation runs,
 * and its boolean result is returned after the site sync.
 */
namespace Services.Components.Cameras.Remove
{
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.InternetAccess;

    internal class RemoveCameraService : IRemoveCameraService
    {
        private readonly ICameraRemover cameraRemover;
        private readonly IRemoveOperationDecorator removeOperationDecorator;

        private readonly IInternetSiteSyncService internetSiteSyncService;

        public RemoveCameraService(
            ICameraRemover cameraRemover,
            IRemoveOperationDecorator removeOperationDecorator,
            IInternetSiteSyncService internetSiteSyncService)
        {
            this.cameraRemover = cameraRemover;
            this.removeOperationDecorator = removeOperationDecorator;
            this.internetSiteSyncService = internetSiteSyncService;
        }

        public async Task<bool> RemoveCameraAsync(
            Camera cameraToRemove,
            RemoveCameraOptions removeCameraOptions,
            CancellationToken ct)
        {
            var removeCameraOperation =
                this.removeOperationDecorator.DecorateWithSpecifiedOptions(
                    this.cameraRemover,
                    removeCameraOptions);

            bool result = await removeCameraOperation.RemoveAsync(cameraToRemove, ct);

            // Synchronization runs whether removal returned true or false, but not if removal
            // threw, since the exception leaves the method before this line.
            await this.internetSiteSyncService.SynchronizeCurrentSiteAsync(true, ct);
            
            return result;
        }

    }
}
