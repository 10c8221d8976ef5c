/*
 * Builds the list of device connections for the current session. Cameras from the local camera
 * list come first, each wrapped in an already-completed connection task. When stored OAuth
 * credentials exist and the current site is an internet site, the stored internet site is loaded
 * and its connections from the internet connection service are checked against the local list. The
 * cancellation token is only passed on to the internet lookup; the local part is synchronous.
 */
namespace Services.Components.DeviceConnection.Private
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.Cameras;
    using Services.Components.InternetAccess;
    using Services.Components.InternetAccess.OAuth;
    using Services.Components.LogInLogOut;
    using Services.Components.Sites;

    internal class DeviceConnectionService : IDeviceConnectionService
    {
        private readonly ICameraListSettingService cameraListSettingService;

        private readonly ISiteService siteService;

        private readonly ITokenCredentialsService tokenCredentialsService;

        private readonly IInternetSiteSettingService internetSiteSettingService;

        private readonly IInternetSiteConnectionService internetSiteConnectionService;

        public DeviceConnectionService(
            ICameraListSettingService cameraListSettingService,
            ISiteService siteService,
            ITokenCredentialsService tokenCredentialsService,
            IInternetSiteSettingService internetSiteSettingService,
            IInternetSiteConnectionService internetSiteConnectionService)
        {
            this.cameraListSettingService = cameraListSettingService;
            this.siteService = siteService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.internetSiteSettingService = internetSiteSettingService;
            this.internetSiteConnectionService = internetSiteConnectionService;
        }

        public IEnumerable<AsyncDeviceConnection> GetConnections(CancellationToken ct)
        {
            // Materialized with ToList so the lazy local query runs once and the result can be
            // appended to while internet connections are merged in.
            List<AsyncDeviceConnection> connectionInfos = this.GetLocalConnections().ToList();

            // HasCredentials is checked first; reading it decrypts the stored token and secret,
            // and a decryption failure clears the stored credentials as a side effect.
            if (this.tokenCredentialsService.HasCredentials && this.siteService.CurrentSite.IsInternetSite)
            {
                InternetSite internetSite = this.internetSiteSettingService.GetInternetSite();

                // GetInternetSite returns null when no internet site has been stored yet, so the
                // internet lookup is skipped and only local connections are returned.
                if (internetSite != null)
                {
                    var internetConnections = this.internetSiteConnectionService.GetConnections(internetSite, ct);

                    foreach (var internetConnection in internetConnections)
                    {
                        if (connectionInfos.Any(connection => connection.SerialNumber == internetConnection.SerialNumber))
                        {
                            connectionInfos.Add(internetConnection);
                        }
                    }
                }
            }

            return connectionInfos;
        }

        /// <summary>
        /// Cameras whose serial numbers are equal are treated as duplicates, so each serial number
        /// yields one connection.
        /// </summary>
        private IEnumerable<AsyncDeviceConnection> GetLocalConnections()
        {
            // Local connections are already known, so each gets a completed task and is marked
            // local.
            return this.cameraListSettingService.Cameras
                .Distinct((cam1, cam2) => cam1.SerialNumber == cam2.SerialNumber)
                .Select(cam => new AsyncDeviceConnection(
                    cam.SerialNumber,
                    Task.FromResult(new DeviceConnectionInfo(cam.SerialNumber, cam.Address, cam.Port)),
                    isLocalConnection: true));
        }
    }
}
