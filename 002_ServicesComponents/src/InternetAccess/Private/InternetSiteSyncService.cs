/*
 * Synchronizes local sites with a remote site service using stored token credentials. There are
 * three async entry points: a full sync, a current-site-only sync and a site-list-only sync. All
 * three acquire one shared async lock, so concurrent calls run one after another. Each can stop
 * early when no credentials exist, and each calls RefreshSites on the site service once its work
 * succeeds. They differ in error handling: the full sync logs web errors and swallows them, the
 * current-site sync rethrows after dropping invalid credentials, and the site-list sync catches
 * nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Web.OAuth;
using Services.Components.Sites;

namespace Services.Components.InternetAccess.Private
{
    internal class InternetSiteSyncService : IInternetSiteSyncService
    {
        private readonly ISiteService siteService;
        private readonly OAuth.ITokenCredentialsService tokenCredentialsService;
        private readonly IInternetSiteSettingService internetSiteSettingService;
        private readonly IInternetSiteListSyncService internetSiteListSyncService;
        private readonly IInternetCurrentSiteSyncService internetCurrentSiteSyncService;
        private readonly IUploadInternetSiteService uploadInternetSiteService;
        /// <summary>
        /// This lock is held by SynchronizeAsync, SynchronizeCurrentSiteAsync and
        /// SynchronizeSiteListAsync. Because it is not reentrant, none of them may call another
        /// while holding it.
        /// </summary>
        private readonly AsyncLock synchronizeAsyncLock = new AsyncLock();

        public InternetSiteSyncService(ISiteService siteService, OAuth.ITokenCredentialsService tokenCredentialsService, IInternetSiteSettingService internetSiteSettingService, IInternetSiteListSyncService internetSiteListSyncService, IInternetCurrentSiteSyncService internetCurrentSiteSyncService, IUploadInternetSiteService uploadInternetSiteService)
        {
            this.siteService = siteService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.internetSiteSettingService = internetSiteSettingService;
            this.internetSiteListSyncService = internetSiteListSyncService;
            this.internetCurrentSiteSyncService = internetCurrentSiteSyncService;
            this.uploadInternetSiteService = uploadInternetSiteService;
        }

        public async Task SynchronizeAsync(bool incrementLocalVersion, CancellationToken ct)
        {
            using (await this.synchronizeAsyncLock.LockAsync(ct))
            {
                if (incrementLocalVersion)
                {
                    // The bump happens before the credentials check, so the local version rises
                    // even when the method then returns early for lack of credentials.
                    this.IncrementLocalVersion();
                }
                Log.Info("Start synchronizing with myTelvonex.");
                if (!this.tokenCredentialsService.HasCredentials)
                {
                    Log.Info("No token credentials.");
                    return;
                }

                try
                {
                    var tokenCredentials = this.tokenCredentialsService.GetCredentials();
                    // The order is fixed: pull the site list, upload local non-internet sites,
                    // sync the current site if it is an internet site, then refresh.
                    await this.internetSiteListSyncService.SynchronizeSiteListAsync(tokenCredentials, ct);
                    await this.uploadInternetSiteService.UploadAllNonInternetSitesAsync(tokenCredentials, ct);

                    var currentSite = this.siteService.CurrentSite;
                    // With no current site, or one that is not an internet site, the per-site sync
                    // is skipped but the refresh still runs.
                    if (currentSite != null && currentSite.IsInternetSite)
                    {
                        await this.internetCurrentSiteSyncService.SynchronizeSiteAsync(tokenCredentials, ct);
                    }

                    // This line is reached only when every step succeeds. A caught web exception
                    // skips the refresh.
                    siteService.RefreshSites();
                    Log.Info("Finished synchronizing with myTelvonex.");
                }
                catch (Telvonex.Web.InvalidCredentialsWebException ex)
                {
                    Log.Warn("The token credentials are invalid: {0}", ex);
                    // Removing the credentials makes later sync calls return at the HasCredentials
                    // check until new credentials are stored.
                    this.tokenCredentialsService.RemoveCredentials();
                }
                catch (Telvonex.Web.TelvonexWebException ex)
                {
                    // Other web errors are only logged, so the caller sees success. Exceptions of
                    // any other type still propagate, and the using block releases the lock.
                    Log.Warn("An error occurred with the request to MyTelvonex. {0}", ex);
                }
            }
        }

        public async Task SynchronizeCurrentSiteAsync(bool incrementLocalVersion, CancellationToken ct)
        {
            using (await this.synchronizeAsyncLock.LockAsync(ct))
            {
                if (incrementLocalVersion)
                {
                    this.IncrementLocalVersion();
                }
                Log.Info("Start synchronizing current site with myTelvonex.");
                if (!this.tokenCredentialsService.HasCredentials)
                {
                    Log.Info("No token credentials.");
                    return;
                }

                try
                {
                    var tokenCredentials = this.tokenCredentialsService.GetCredentials();
                    var currentSite = this.siteService.CurrentSite;
                    if (currentSite != null && currentSite.IsInternetSite)
                    {
                        await this.internetCurrentSiteSyncService.SynchronizeSiteAsync(tokenCredentials, ct);                        
                    }

                    siteService.RefreshSites();
                    Log.Info("Finished synchronizing current site with myTelvonex.");
                }
                catch (Telvonex.Web.InvalidCredentialsWebException ex)
                {
                    Log.Warn("The token credentials are invalid: {0}", ex);
                    this.tokenCredentialsService.RemoveCredentials();
                    // Unlike SynchronizeAsync, this rethrows after removing the credentials, so
                    // the caller learns the sync failed.
                    throw;
                }
            }
        }

        /// <summary>
        /// There is no version-increment option and no catch here. Any exception from the list sync
        /// or the upload propagates, and the lock is still released by the using block.
        /// </summary>
        public async Task SynchronizeSiteListAsync(CancellationToken ct)
        {
            using (await this.synchronizeAsyncLock.LockAsync(ct))
            {
                Log.Info("Start synchronizing SiteList with myTelvonex.");
                if (!this.tokenCredentialsService.HasCredentials)
                {
                    Log.Info("No token credentials.");
                    return;
                }

                var tokenCredentials = this.tokenCredentialsService.GetCredentials();
                await this.internetSiteListSyncService.SynchronizeSiteListAsync(tokenCredentials, ct);
                await this.uploadInternetSiteService.UploadAllNonInternetSitesAsync(tokenCredentials, ct);

                siteService.RefreshSites();
                Log.Info("Finished synchronizing SiteList with myTelvonex.");
            }
        }

        public void SynchronizeCurrentSiteWithLocalInternetSettings()
        {
            // This call runs without taking the sync lock.
            this.internetCurrentSiteSyncService.SynchronizeSiteWithLocalInternetSettings();
        }

        private void IncrementLocalVersion()
        {
            // When no internet site settings are stored, nothing changes. Otherwise, for example,
            // LocalVersion 4 becomes 5 and the settings are written back.
            var currentSettings = this.internetSiteSettingService.GetInternetSite();
            if (currentSettings != null)
            {
                currentSettings.LocalVersion++;
                Log.Info("Increments local version to: {0}", currentSettings.LocalVersion);
                this.internetSiteSettingService.SetInternetSite(currentSettings);
            }
        }
    }
}
