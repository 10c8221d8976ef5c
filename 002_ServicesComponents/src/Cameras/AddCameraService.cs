/*
 * Saves new cameras first and lets the saved list decide which of them are new, then puts only
 * those into the runtime list, matched by id. The second entry point does the same and then asks
 * the internet site sync to synchronize the current site.
 */
namespace Services.Components.Cameras
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Services.Components.InternetAccess;

    /// <summary>
    ///     Adds cameras to the saved list (at their address in the site they come from) and then
    ///     to the runtime list; cameras the saved list skips as duplicates are not added.
    /// </summary>
    internal class AddCameraService : IAddCameraService
    {
        #region Dependencies

        private readonly ICameraListSettingService cameraListSettingService;
        private readonly ICameraService cameraService;
        private readonly IInternetSiteSyncService internetSiteSyncService;

        #endregion

        public AddCameraService(ICameraListSettingService cameraListSettingService, ICameraService cameraService, IInternetSiteSyncService internetSiteSyncService)
        {
            Parameter.RequiresNotNull(cameraListSettingService, "cameraListSettingService");
            Parameter.RequiresNotNull(cameraService, "cameraService");
            Parameter.RequiresNotNull(internetSiteSyncService, "internetSiteSyncService");
            this.cameraListSettingService = cameraListSettingService;
            this.cameraService = cameraService;
            this.internetSiteSyncService = internetSiteSyncService;
        }

        public void AddCameras(IEnumerable<AddableCamera> cameras)
        {
            Parameter.RequiresNotNull(cameras, "cameras");
            // The input is materialised once because it is read three times: for saving, for the
            // count in the log and for the runtime filter.
            var list = cameras.ToList();
            var added = this.cameraListSettingService.AddRange(list.Select(c => new StoredCamera(c.ToCameraWithLocalAddress())).ToList());
            Log.Info("Added {0} of {1} cameras.", added.Count, list.Count);
            // The runtime list gets the original objects, not their local-address copies; with
            // three cameras passed and one already saved, the log reads "Added 2 of 3" and those
            // two are added.
            this.cameraService.AddRange(list.Where(c => added.Any(a => a.Id == c.Id)).Cast<Camera>().ToList());
        }

        public Task AddCamerasAndUpdateInternetSiteAsync(IEnumerable<AddableCamera> cameras)
        {
            this.AddCameras(cameras);
            // AddCameras runs before the task is created, so its exceptions reach the caller
            // directly rather than through the task; the sync gets no token and cannot be
            // cancelled.
            return this.internetSiteSyncService.SynchronizeCurrentSiteAsync(true, CancellationToken.None);
        }
    }
}
