/*
 * Keeps an in-memory store of cloud site data in step with the locally known internet sites, and
 * saves that store to settings. DownloadAsync and the public UpdateAsync follow the same path.
 * Each one claims the store's IsDownloading flag under syncLock, returns at once if another run
 * already holds it, and clears the flag in a finally block. Both then call the private
 * UpdateAsync. That method needs saved token credentials, can synchronize the site list first,
 * refreshes the store, and writes it back to settings when at least one site was fetched. Cancel
 * either signals the current run's token or empties the store.
 */
namespace Services.Components.CameraDiscovery.InternetCameras
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Web;
    using Telvonex.Web.OAuth;
    using InternetAccess;
    using InternetAccess.OAuth;
    using Sites;

    public class InternetCameraDownloadService : IInternetCameraDownloadService
    {
        private readonly IInternetSiteListSyncService internetSiteListSyncService;
        private readonly IInternetSiteService internetSiteService;
        private readonly IInternetSiteSettingService internetSiteSettingService;
        private readonly IInternetSiteStore internetSiteStore;
        private readonly ISiteService siteService;
        private readonly ITokenCredentialsService tokenCredentialsService;
        /// <summary>
        /// syncLock guards only the check-and-set and the reset of IsDownloading; the store guards
        /// its own collection with a separate lock.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// cts is replaced at the start of every run that has credentials and is kept afterwards,
        /// so Cancel reaches the token of the latest run.
        /// </summary>
        private CancellationTokenSource cts;


        public InternetCameraDownloadService(
            IInternetSiteListSyncService internetSiteListSyncService,
            IInternetSiteService internetSiteService,
            IInternetSiteSettingService internetSiteSettingService,
            IInternetSiteStore internetSiteStore,
            ISiteService siteService,
            ITokenCredentialsService tokenCredentialsService)
        {
            this.internetSiteListSyncService = internetSiteListSyncService;
            this.internetSiteService = internetSiteService;
            this.internetSiteSettingService = internetSiteSettingService;
            this.internetSiteStore = internetSiteStore;
            this.siteService = siteService;
            this.tokenCredentialsService = tokenCredentialsService;
        }

        public async Task DownloadAsync()
        {
            // The flag is checked and set inside one lock, so two concurrent callers cannot both
            // start; the second returns without waiting for the running download.
            lock (this.syncLock)
            {
                if (this.internetSiteStore.IsDownloading)
                {
                    return;
                }
                this.internetSiteStore.IsDownloading = true;
            }
            
            // Seeding the store from settings lets the refresh compare versions against what was
            // saved before, so it skips fetching sites that have not changed.
            var sites = this.internetSiteSettingService.GetInternetSites();
            foreach (var site in sites)
            {
                this.internetSiteStore.StoreSite(site);
            }

            try
            {
                // Passing false skips synchronizing the site list, so only the store is refreshed.
                await UpdateAsync(syncSites: false);
            }
            finally
            {
                lock (this.syncLock)
                {
                    // This line is in a finally block, so IsDownloading is reset even when an
                    // exception escapes UpdateAsync.
                    this.internetSiteStore.IsDownloading = false;
                }
            }
        }
        
        public async Task UpdateAsync()
        {
            lock (this.syncLock)
            {
                if (this.internetSiteStore.IsDownloading)
                {
                    return;
                }
                this.internetSiteStore.IsDownloading = true;
            }
            Log.Info("Start updating internet cameras");
            
            try
            {
                // Unlike DownloadAsync, this path synchronizes the site list first and does not
                // seed the store from settings.
                await UpdateAsync(syncSites: true);

                Log.Info("Finished updating internet cameras");
            }
            finally
            {
                lock (this.syncLock)
                {
                    this.internetSiteStore.IsDownloading = false;
                }
            }
        }

        public void Cancel()
        {
            Log.Info("Cancel downloading of internet cameras");

            // If no run is in progress, or no run got far enough to create a token, cancelling
            // empties the store instead.
            if (this.internetSiteStore.IsDownloading && this.cts != null)
            {
                this.cts.Cancel();
            }
            else
            {
                this.internetSiteStore.Clear();
            }
        }
        
        private async Task UpdateAsync(bool syncSites)
        {
            var credentials = tokenCredentialsService.GetCredentials();
            if (credentials == null)
            {
                Log.Info($"Not signed in to MyTelvonex");
                return;
            }
            
            cts = new CancellationTokenSource();

            var success = await UpdateInternetCamerasAsync(syncSites, credentials, cts.Token);
            // success is false both when nothing new was fetched and when a handled error
            // occurred, so settings are rewritten only after at least one site was stored.
            if (success)
            {
                this.internetSiteSettingService.SetInternetSites(this.internetSiteStore.GetSites());
            }
        }


        private async Task<bool> UpdateInternetCamerasAsync(bool syncSites, TokenCredentials credentials, CancellationToken ct)
        {
            try
            {
                Log.Info("Starting download of internet cameras from MyTelvonex...");

                if (syncSites)
                {
                    await this.internetSiteListSyncService.SynchronizeSiteListAsync(credentials, ct);
                }

                var result = await this.UpdateInternetSiteStoreAsync(credentials, ct);
                
                Log.Info("Download of internet cameras finished.");

                return result;
            }
            catch (InvalidCredentialsWebException e)
            {
                Log.Warn("The token credentials are invalid: {0}", e);
                
                // The run then ends with false, and settings are left unchanged.
                tokenCredentialsService.RemoveCredentials();
            }
            catch (TelvonexWebException e)
            {
                Log.Warn("An error occurred with the request to MyTelvonex. {0}", e);
            }
            catch (TaskCanceledException)
            {
                Log.Info("Download of internet cameras cancelled.");

                // A cancelled run discards the whole store, including sites seeded from settings;
                // because false is returned, the settings are not rewritten.
                this.internetSiteStore.Clear();
            }

            return false;
        }

        private async Task<bool> UpdateInternetSiteStoreAsync(TokenCredentials credentials, CancellationToken ct)
        {
            var storedSites = false;

            // localSites is a deferred query over siteService.Sites, so it is evaluated again by
            // the deletion filter and by the loop.
            var localSites = this.siteService.Sites.Where(s => s.IsInternetSite);
            
            var internetSites = this.internetSiteStore.GetSites();
            // This selects stored entries whose Id matches no local site's InternetId; RemoveSites
            // materializes this lazy query before removing anything.
            var storedSitesToDelete = internetSites.Where(storedSite => !localSites.Contains(site => storedSite.Id.Equals(site.InternetId)));
            this.internetSiteStore.RemoveSites(storedSitesToDelete);
            
            foreach (var localSite in localSites)
            {
                // The store is keyed by Id, so at most one entry in this snapshot can match.
                var storedSite = internetSites.SingleOrDefault(s => s.Id.Equals(localSite.InternetId));
                // A site is fetched when it is missing from the store or when its local
                // InternetVersion is newer. For example, local version 4 against stored version 3
                // is fetched, while 3 against 3 is skipped.
                if (storedSite != null && !(localSite.InternetVersion > storedSite.Version))
                {
                    continue;
                }
                
                var internetSite = await internetSiteService.GetSiteAsync(localSite, credentials, ct);
                Log.Info("Storing site. LocalSite: {0}, DownLoadedSite {1}", localSite, internetSite);
                // The entry is keyed by the cloud site's Id and keeps the local site's Id, and the
                // returned flag records that at least one site was stored.
                this.internetSiteStore.StoreSite(new StoredInternetSite(localSite.Id, internetSite));
                storedSites = true;
            }
            return storedSites;
        }
    }
}
