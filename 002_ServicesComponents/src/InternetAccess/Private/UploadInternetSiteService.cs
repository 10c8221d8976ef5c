/*
 * Publishes locally stored sites to the internet service, with one upload per site running
 * concurrently. Each upload sends the site with its stored cameras and records the returned
 * internet id and version. When the service reports a site with the same name, the local copy is
 * dropped if the internet site holds the same cameras. Otherwise the site list is synchronized,
 * the local site is renamed and the upload is retried under the new name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.Logging;
using Telvonex.Web.OAuth;
using Services.Components.Cameras;
using Core.Components.Settings;
using Services.Components.Settings;
using Services.Components.Sites;

namespace Services.Components.InternetAccess.Private
{
    internal class UploadInternetSiteService : IUploadInternetSiteService
    {
        private readonly ISiteService siteService;
        private readonly IApplicationSiteSettingsRepository applicationSiteSettingsRepository;
        private readonly IInternetSiteService internetSiteService;
        private readonly ISiteListSettingService siteListSettingService;
        private readonly IInternetSiteListSyncService internetSiteListSyncService;
        private readonly ICameraService cameraService;

        public UploadInternetSiteService(
            ISiteService siteService,
            IApplicationSiteSettingsRepository applicationSiteSettingsRepository,
            IInternetSiteService internetSiteService,
            ISiteListSettingService siteListSettingService,
            IInternetSiteListSyncService internetSiteListSyncService,
            ICameraService cameraService)
        {
            this.siteService = siteService;
            this.applicationSiteSettingsRepository = applicationSiteSettingsRepository;
            this.internetSiteService = internetSiteService;
            this.siteListSettingService = siteListSettingService;
            this.internetSiteListSyncService = internetSiteListSyncService;
            this.cameraService = cameraService;
        }

        public async Task UploadAllNonInternetSitesAsync(TokenCredentials credentials, CancellationToken ct)
        {
            Log.Info("Uploading Non-Internet sites");

            var notUploadedSites = siteService.Sites.Where(s => !s.IsInternetSite);
            // ToList runs the lazy Where and Select, so every upload starts before any is awaited.
            // WhenAll then waits for all of them and rethrows a failure from any of them.
            var tasks = notUploadedSites.Select(notUploadedSite => UploadNonInternetSiteAsync(notUploadedSite, credentials, ct)).ToList();
            await Task.WhenAll(tasks);
        }

        public async Task UploadNonInternetSiteAsync(Site siteToUpload, TokenCredentials credentials, CancellationToken ct)
        {
            Log.Info("Uploads existing non-internet site to internet. id: {0}, name: {1}", siteToUpload.Id, siteToUpload.Name);

            var storedCameras = applicationSiteSettingsRepository.GetCamerasForSite(siteToUpload.Id);
            var siteToReplace = false;
            var existingSites = Enumerable.Empty<Site>();
            try
            {
                var cloudSite = await internetSiteService.AddSiteAsync(siteToUpload, storedCameras, credentials, ct);

                siteListSettingService.SetInternetSiteInfo(siteToUpload.Id, cloudSite.InternetId, cloudSite.InternetVersion);
            }
            catch (ExistingSiteException ex)
            {
                Log.Info("A site with the same name already exists: {0}", ex);
                existingSites = ex.ExistingSites;
                siteToReplace = true;
            }

            // Only a same-name conflict reaches this branch; after a successful add, siteToReplace
            // stays false and the method ends.
            if (siteToReplace)
            {
                // String equality is ordinal and case-sensitive, so a name that differs only in
                // case is not treated as a duplicate.
                var duplicateSite = existingSites.FirstOrDefault(s => s.Name == siteToUpload.Name);
                // When the camera service is logged in and this is the current site, the camera
                // comparison is skipped and the site is always renamed, so the current site is
                // never removed here.
                if (duplicateSite != null && !(cameraService.IsLoggedIn && siteService.CurrentSite.Id == siteToUpload.Id))
                {
                    var duplicateSitesAreThoseInInternet = await IsDuplicateSiteAsync(duplicateSite, credentials, storedCameras, ct);
                    if (duplicateSitesAreThoseInInternet)
                    {
                        Log.Info("Duplicate sites with name {0} exist.", duplicateSite);
                        RemoveLocalDuplicateSite(siteToUpload, duplicateSite);
                        return;
                    }
                }

                // Reached when no exact-name match was found, the current-site rule above applied,
                // or the cameras differ.
                await RenameAndSyncLocalSiteAsync(siteToUpload, credentials, ct);
            }
        }

        private async Task<bool> IsDuplicateSiteAsync(Site siteOnInternetWithSameName, TokenCredentials credentials,
            IEnumerable<StoredCamera> cameras, CancellationToken ct)
        {
            var site = await internetSiteService.GetSiteAsync(siteOnInternetWithSameName, credentials, ct);
            // Counts must match, and each stored camera must match an internet camera on both
            // serial number and video source index. For example, local (A,0),(B,1) against
            // internet (A,0),(B,1) gives true, while internet (A,0),(B,0) fails on B.
            return cameras.Count() == site.Cameras.Count() && cameras.All(c => site.Cameras.Contains(sc => sc.SerialNumber == c.SerialNumber && sc.VideoSource == c.VideoSourceIndex));
        }

        private void RemoveLocalDuplicateSite(Site siteToUpload, Site siteOnInternetWithSameName)
        {
            // If the site being removed is current, current moves to the local site carrying the
            // duplicate's InternetId; First throws if no site has it.
            if (siteToUpload.Id == siteService.CurrentSite.Id)
            {
                siteService.CurrentSite = siteService.Sites.First(site => site.InternetId == siteOnInternetWithSameName.InternetId);
            }
            siteListSettingService.RemoveSite(siteToUpload.Id);
        }

        private async Task RenameAndSyncLocalSiteAsync(Site siteToUpload, TokenCredentials credentials, CancellationToken ct)
        {
            Log.Info("Renaming and syncing local site {0}. ", siteToUpload);

            await internetSiteListSyncService.SynchronizeSiteListAsync(credentials, ct);

            siteListSettingService.RenameSite(siteToUpload.Id, siteService.SuggestNewSiteName(siteToUpload.Name));
            // The site is read again by Id so the retry sends the renamed site and not the object
            // holding the old name.
            siteToUpload = siteListSettingService.Sites.First(s => s.Id == siteToUpload.Id);
            // The retry recurses, so if the suggested name also conflicts, the same path runs
            // again with another suggestion.
            await UploadNonInternetSiteAsync(siteToUpload, credentials, ct);
        }
    }
}
