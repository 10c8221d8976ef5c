/*
 * Reconciles the current local site and its stored camera list with the site record fetched
 * through IInternetSiteService, or uploads the local site when only the local side has changed.
 * SynchronizeSiteAsync decides by comparing the cached internet site's Version and LocalVersion
 * with the freshly fetched Version. SynchronizeSiteWithLocalInternetSettings reapplies the cached
 * copy without a request. Applying a remote site stores its id and version, renames the site, then
 * removes, renames, adds and reorders cameras, each matched by serial number plus video source
 * index. Camera change events are raised only while the camera service reports being logged in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Web;
using Telvonex.Web.OAuth;
using Services.Components.Cameras;
using Services.Components.Sites;
using Services.Components.DeviceConnection;
using Services.Components.InternetAccess.OAuth;

namespace Services.Components.InternetAccess.Private
{
    /// <summary>
    /// Holds no state of its own beyond the injected services; every step reads the current site
    /// and camera list afresh from the setting services.
    /// </summary>
    internal class InternetCurrentSiteSyncService : IInternetCurrentSiteSyncService
    {
        private readonly ICameraChanged cameraChanged;
        private readonly ICameraListSettingService cameraListSettingService;
        private readonly ICameraService cameraService;
        private readonly ICameraListComposer cameraListComposer;
        private readonly IConnectionInfoService connectionInfoService;
        private readonly IInternetSiteService internetSiteService;
        private readonly IInternetSiteSettingService internetSiteSettingService;
        private readonly ISiteListSettingService siteListSettingService;
        private readonly ITokenCredentialsService tokenCredentialsService;

        public InternetCurrentSiteSyncService(ICameraChanged cameraChanged, ICameraListSettingService cameraListSettingService, ICameraService cameraService, 
            ICameraListComposer cameraListComposer, IConnectionInfoService connectionInfoService, IInternetSiteService internetSiteService, 
            IInternetSiteSettingService internetSiteSettingService, ISiteListSettingService siteListSettingService,
            ITokenCredentialsService tokenCredentialsService)
        {
            this.cameraChanged = cameraChanged;
            this.cameraListComposer = cameraListComposer;
            this.connectionInfoService = connectionInfoService;
            this.internetSiteService = internetSiteService;
            this.internetSiteSettingService = internetSiteSettingService;
            this.siteListSettingService = siteListSettingService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.cameraListSettingService = cameraListSettingService;
            this.cameraService = cameraService;
        }

        /// <summary>
        /// The remote site is fetched even when it ends up unused, because its Version is needed to
        /// detect a remote change.
        /// </summary>
        public async Task SynchronizeSiteAsync(TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(credentials);

            var currentSite = siteListSettingService.CurrentSite;
            Log.Info("Synchronize current site. {0}", currentSite);

            // The cached copy is read before the fetch so the comparison uses the version last
            // received, not the new one.
            var localInternetSite = internetSiteSettingService.GetInternetSite();
            var internetSite = await internetSiteService.GetSiteAsync(currentSite, credentials, ct);

            // Example: cached Version 5, LocalVersion 6, remote Version 5 uploads the local site;
            // remote Version 6 applies the remote site and overwrites local edits. With no cached
            // copy the remote site is always applied.
            if (localInternetSite != null && IsLocalSiteChanged(localInternetSite) && !MyTelvonexChanged(localInternetSite, internetSite))
            {
                await UpdateInternetSiteAsync(credentials, ct);
            }
            else
            {
                SynchronizeCurrentSite(currentSite, internetSite);
            }
        }

        /// <summary>
        /// Does nothing when no internet site has been cached yet.
        /// </summary>
        public void SynchronizeSiteWithLocalInternetSettings()
        {
            var currentSite = siteListSettingService.CurrentSite;

            Log.Info("Synchronize current site with local copy of internet site settings. {0}", currentSite);

            var localInternetSite = internetSiteSettingService.GetInternetSite();

            if (localInternetSite != null)
            {
                SynchronizeCurrentSite(currentSite, localInternetSite);
            }
        }
        
        private static bool MyTelvonexChanged(InternetSite localInternetSite, InternetSite internetSite)
        {
            return localInternetSite.Version != internetSite.Version;
        }

        /// <summary>
        /// In SynchronizeSiteAsync this is the signal that the local site has changes not reflected
        /// in the stored Version.
        /// </summary>
        private static bool IsLocalSiteChanged(InternetSite localInternetSite)
        {
            return localInternetSite.LocalVersion != localInternetSite.Version;
        }

        /// <summary>
        /// Steps run in this order so that reordering, which reads the stored camera list last,
        /// sees removals, renames and additions already applied.
        /// </summary>
        private void SynchronizeCurrentSite(Site currentSite, InternetSite internetSite)
        {
            Log.Info("Update current site {0} with data from MyTelvonex: {1}", currentSite, internetSite);

            // The remote id and version are stored first, so later comparisons in
            // SynchronizeSiteAsync use this site's Version.
            SetInternetSiteSettings(internetSite);

            if (currentSite.Name != internetSite.Name)
            {
                siteListSettingService.RenameSite(currentSite.Id, internetSite.Name);
            }

            RemoveCameras(internetSite.Cameras);
            UpdateCameras(internetSite.Cameras);
            AddNewCameras(internetSite.Cameras);
            ReorderCameras(internetSite);
        }

        private void SetInternetSiteSettings(InternetSite internetSite)
        {
            siteListSettingService.SetInternetSiteInfo(siteListSettingService.CurrentSite.Id, internetSite.Id, internetSite.Version);
            internetSiteSettingService.SetInternetSite(internetSite);
        }

        /// <summary>
        /// After replacing the remote site it is fetched again so the cached copy and stored
        /// version match what the server now holds.
        /// </summary>
        private async Task UpdateInternetSiteAsync(TokenCredentials credentials, CancellationToken ct)
        {
            Log.Info("Update MyTelvonex site with current site: {0}", siteListSettingService.CurrentSite);

            try
            {
                await internetSiteService.ReplaceSiteAsync(siteListSettingService.CurrentSite, cameraListSettingService.Cameras, credentials, ct);

                var internetSite = await internetSiteService.GetSiteAsync(siteListSettingService.CurrentSite, credentials, ct);

                SetInternetSiteSettings(internetSite);
            }
            catch (InvalidCredentialsWebException ex)
            {
                // Both catch blocks log and swallow the error; no settings are stored, so the
                // cached versions still differ and the next SynchronizeSiteAsync call tries the
                // upload again.
                Log.Warn("The token credentials are invalid. Could not update site: {0}", ex);

                // Stored token credentials are cleared only for this exception type.
                tokenCredentialsService.RemoveCredentials();
            }
            catch (TelvonexWebException ex)
            {
                Log.Warn("An error occurred with the request to MyTelvonex. Could not update site: {0}", ex);
            }
        }

        /// <summary>
        /// Renames local cameras whose serial number and video source match a remote camera but
        /// whose name differs.
        /// </summary>
        private void UpdateCameras(IEnumerable<InternetCamera> internetCameras)
        {
            var localCameras = cameraListSettingService.Cameras;

            if (localCameras.Any())
            {
                var camerasUpdated = new List<StoredCamera>();

                foreach (var camera in internetCameras)
                {
                    // The name test sits inside the match, so a camera with an equal name is
                    // skipped. Example: local "Door" and remote "Gate" for the same serial and
                    // source 0 yields a rename to "Gate".
                    var localCamera = localCameras.FirstOrDefault(c => c.SerialNumber == camera.SerialNumber && c.VideoSourceIndex == camera.VideoSource && c.Name != camera.Name);

                    if (localCamera != null)
                    {
                        Log.Info("Rename camera: {0}: port{1}", localCamera.SerialNumber, localCamera.VideoSourceIndex);
                        var cameraRenamed = cameraListSettingService.RenameCamera(localCamera, camera.Name);
                        camerasUpdated.Add(cameraRenamed);
                    }
                }

                // One Changed event carries all renamed cameras; none is raised when nothing was
                // renamed.
                if (camerasUpdated.Any() && cameraService.IsLoggedIn)
                {
                    cameraChanged.Changed(cameraListComposer.ComposeCameraList(camerasUpdated));
                }
            }
        }

        /// <summary>
        /// Removes every local camera that has no remote camera with the same serial number and
        /// video source index.
        /// </summary>
        private void RemoveCameras(IEnumerable<InternetCamera> internetCameras)
        {
            var localCameras = cameraListSettingService.Cameras;

            if (localCameras.Any())
            {
                // ToList materializes the result before removal, so the removal does not change
                // what this list holds.
                var removedCameras = (from localCamera in localCameras 
                                      where !internetCameras.Any(internetCamera => internetCamera.SerialNumber == localCamera.SerialNumber 
                                                                                    && internetCamera.VideoSource == localCamera.VideoSourceIndex) 
                                      select localCamera).ToList();

                if (removedCameras.Any())
                {
                    var cameraIds = string.Join(",", removedCameras.Select(c => c.SerialNumber + " source: " + c.VideoSourceIndex));
                    Log.Info("Remove cameras: {0}", cameraIds);

                    // Removal is by stored Id, while matching uses serial number and video source.
                    cameraListSettingService.RemoveRange(removedCameras.Select(camera => camera.Id));

                    if (cameraService.IsLoggedIn)
                    {
                        cameraChanged.Removed(cameraListComposer.ComposeCameraList(removedCameras));
                    }
                }
            }
        }

        /// <summary>
        /// Runs after removal and renaming, so only remote cameras with no stored match by serial
        /// number and video source become new entries.
        /// </summary>
        private void AddNewCameras(IEnumerable<InternetCamera> internetCameras)
        {
            var newCameras = internetCameras
                .Where(internetCamera => !cameraListSettingService.Cameras
                    .Any(c => c.SerialNumber == internetCamera.SerialNumber && c.VideoSourceIndex == internetCamera.VideoSource))
                .ToList();

            if (newCameras.Any())
            {
                Log.Info("Adding new cameras: {0}", string.Join(",", newCameras.Select(c => c.SerialNumber + " source: " + c.VideoSource)));

                // The stored cameras returned by AddRange, not the remote records, feed the
                // connection setup and the Added event.
                var camerasAdded = cameraListSettingService.AddRange(newCameras.Select(cameras => new StoredCamera(cameras)).ToList());

                AddNewDeviceConnections(camerasAdded);

                if (cameraService.IsLoggedIn)
                {
                    cameraChanged.Added(cameraListComposer.ComposeCameraList(camerasAdded));
                }
            }
        }

        /// <summary>
        /// Creates connection info from each new camera's address and port, but only for serial
        /// numbers that have none yet, so existing connection settings are kept.
        /// </summary>
        private void AddNewDeviceConnections(IEnumerable<StoredCamera> camerasAdded)
        {
            // This sequence is lazy; the null checks run when UpdateConnectionInfo enumerates it.
            IEnumerable<DeviceConnectionInfo> deviceConnectionInfos = 
                camerasAdded.Where(c => connectionInfoService.GetConnectionInfo(c.SerialNumber) == null)
                            .Select(camera => new DeviceConnectionInfo(camera.SerialNumber, camera.Address, camera.Port));

            connectionInfoService.UpdateConnectionInfo(deviceConnectionInfos);
        }

        /// <summary>
        /// Sets the stored camera order to the order of the remote camera list.
        /// </summary>
        private void ReorderCameras(InternetSite internetSite)
        {
            var orderedCameras = new List<StoredCamera>();

            var cameras = cameraListSettingService.Cameras;
            foreach (var camera in internetSite.Cameras)
            {
                var local = cameras.FirstOrDefault(c => c.SerialNumber == camera.SerialNumber && c.VideoSourceIndex == camera.VideoSource);
                // Falls back to a new StoredCamera built from the remote record when no stored
                // camera matches.
                orderedCameras.Add(local ?? new StoredCamera(camera));
            }

            cameraListSettingService.ReorderCameras(orderedCameras);

            if (cameraService.IsLoggedIn)
            {
                // A Reordered event is raised on every sync while logged in, even if the order is
                // unchanged.
                cameraChanged.Reordered(cameraListComposer.ComposeCameraList(orderedCameras));
            }
        }
    }
}
