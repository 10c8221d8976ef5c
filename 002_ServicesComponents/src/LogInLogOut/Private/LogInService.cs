/*
 * Runs a user log-in on a worker task. It first tries to synchronize the current site with the
 * internet service, then gathers device connections, retrying once with local internet settings
 * when the sync failed and no connections were found. The password is then tried against those
 * connections, and the result is discarded as SiteRemoved if the current site changed or vanished
 * meanwhile. Only on success does it write the connection infos, the password, the user access
 * level and the logged-in flag into the shared services.
 */
namespace Services.Components.LogInLogOut.Private
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using Telvonex.Core.Logging;
    using Services.Components.InternetAccess;
    using Services.Components.Password;
    using Services.Components.UserAccess;
    using Services.Components.Cameras;
    using Telvonex.Web;
    using Services.Components.DeviceConnection;
    using Services.Components.Sites;

    internal class LogInService : ILogInService
    {
        private readonly ILogInAttemptService logInAttemptService;
        private readonly IPasswordService passwordService;
        private readonly ICurrentUserService currentUserService;
        private readonly ICameraService cameraService;
        private readonly IConnectionInfoService connectionInfoService;
        private readonly IDeviceConnectionService deviceConnectionService;
        private readonly ISiteService siteService;
        private readonly IInternetSiteSyncService internetSiteSyncService;

        public LogInService(
            ILogInAttemptService logInAttemptService,
            IPasswordService passwordService,
            ICurrentUserService currentUserService,
            ICameraService cameraService,
            IConnectionInfoService connectionInfoService,
            IDeviceConnectionService deviceConnectionService,
            ISiteService siteService,
            IInternetSiteSyncService internetSiteSyncService)
        {
            this.logInAttemptService = logInAttemptService;
            this.passwordService = passwordService;
            this.currentUserService = currentUserService;
            this.cameraService = cameraService;
            this.connectionInfoService = connectionInfoService;
            this.deviceConnectionService = deviceConnectionService;
            this.siteService = siteService;
            this.internetSiteSyncService = internetSiteSyncService;
        }

        /// <summary>
        /// Can return Canceled, SiteSyncFailed, SiteRemoved or whatever result the attempt service
        /// reports; the whole sequence runs inside Task.Run.
        /// </summary>
        public Task<LogInResult> LogInAsync(string password, bool savePassword, CancellationToken ct)
        {
            Log.Info("LogIn - Started");

            return Task.Run(async () =>
            {
                // The id is captured before any await so the later check can tell whether another
                // client removed or switched the site; with no current site it is Guid.Empty.
                var siteId = this.siteService.CurrentSite == null
                                 ? Guid.Empty
                                 : this.siteService.CurrentSite.Id;

                // The linked source is passed to the sync, the connection lookup and the attempt,
                // so cancelling ct reaches all three.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    var synFailed = false;

                    try
                    {
                        // A web error only marks the sync as failed and the log-in goes on;
                        // cancellation during the sync ends the log-in with Canceled.
                        await this.internetSiteSyncService.SynchronizeCurrentSiteAsync(false, cts.Token);
                    }
                    catch (TelvonexWebException e)
                    {
                        Log.Warn("Error occurred with the request to SolmeBex.{0}", e);
                        synFailed = true;
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info("LogIn was canceled.");
                        return LogInResult.Canceled;
                    }

                    var deviceConnections = this.GetDeviceConnections(cts, synFailed);

                    // The log-in gives up only for an internet site that has no connections after
                    // a failed sync; a local site, or any site with connections, goes on to the
                    // attempt even with zero connections.
                    if (!deviceConnections.Any() && synFailed
                        && this.siteService.CurrentSite != null && this.siteService.CurrentSite.IsInternetSite)
                    {
                        return LogInResult.SiteSyncFailed;
                    }

                    var result = await this.logInAttemptService.TryLogInAsync(password, deviceConnections, cts);

                    // This check runs after the attempt whatever its result, so SiteRemoved
                    // replaces even an Ok result. A null site or a different id both count as
                    // removal.
                    if (this.siteService.CurrentSite == null || siteId != this.siteService.CurrentSite.Id)
                    {
                        Log.Info("The site ({0}) have been removed by another client.", siteId);
                        return LogInResult.SiteRemoved;
                    }

                    // Shared services change only on Ok; any other result leaves them as they
                    // were.
                    if (result.LogInResult == LogInResult.Ok)
                    {
                        Log.Info("LogIn - Successful");
                        this.UpdateServicesAfterLogIn(result, password, savePassword);
                    }

                    Log.Info("LogIn - result: {0}", result.LogInResult);
                    return result.LogInResult;
                }
            });
        }

        /// <summary>
        /// Connections are requested once. Only when none come back and the sync failed are local
        /// internet settings applied to the current site and the request repeated, so after a
        /// successful sync an empty result is returned unchanged.
        /// </summary>
        private IEnumerable<AsyncDeviceConnection> GetDeviceConnections(CancellationTokenSource cts, bool synchFailed)
        {
            var connections = this.deviceConnectionService.GetConnections(cts.Token);

            if (!connections.Any())
            {
                if (synchFailed)
                {
                    this.internetSiteSyncService.SynchronizeCurrentSiteWithLocalInternetSettings();
                    connections = this.deviceConnectionService.GetConnections(cts.Token);
                }      
            }

            return connections;
        }

        /// <summary>
        /// The connection infos, password and access level are stored first, and IsLoggedIn is set
        /// last, after the other services already hold the new values.
        /// </summary>
        private void UpdateServicesAfterLogIn(LogInAttemptResult result, string password, bool savePassword)
        {
            this.connectionInfoService.UpdateConnectionInfo(result.DeviceConnectionInfos);
            this.passwordService.SetPassword(password, savePassword);
            this.currentUserService.SetCurrentUser(result.UserAccessLevel);

            this.cameraService.IsLoggedIn = true;
        }
    }
}
