/*
 * Maps local sites and stored cameras to the web site client's models and back, then adds,
 * replaces, removes, reads and lists remote sites using token credentials. Adding first lists the
 * remote sites and rejects a name that is already taken. Replacing first reads the current remote
 * site, so a camera whose address ends with the configured remote-access domain uploads its remote
 * manual address instead. A missing local internet version is sent as 0.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Telvonex.Web.Sites;
using Telvonex.Web.OAuth;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

using Services.Components.Cameras;
using Services.Components.Sites;
using Services.Components.LogInLogOut;

using Site = Services.Components.Sites.Site;
using Camera = Telvonex.Web.Sites.Camera;

namespace Services.Components.InternetAccess.Private
{
    internal class InternetSiteService : IInternetSiteService
    {
        private readonly ISiteClient siteClient;
        private readonly IRemoteAccessTopLevelDomainNameSetting domainNameSetting;

        public InternetSiteService(ISiteClient siteClient, IRemoteAccessTopLevelDomainNameSetting domainNameSetting)
        {
            this.domainNameSetting = domainNameSetting;
            this.siteClient = siteClient;
        }

        public async Task<AddedInternetSite> AddSiteAsync(Site site, IEnumerable<StoredCamera> cameras, TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(site);
            Parameter.RequiresNotNull(cameras);
            Parameter.RequiresNotNull(credentials);

            var existingSites = await siteClient.ListSitesAsync(credentials, ct);

            // The name must match exactly. String Equals is ordinal and case-sensitive, so names
            // differing only in case count as different sites.
            if (existingSites.Contains((s) => s.Name.Equals(site.Name)))
            {
                // The exception carries every remote site, mapped the same way as ListSitesAsync,
                // with an empty local Guid.
                throw new ExistingSiteException(existingSites
                    .Select((s) => new Site(s.Name, Guid.Empty, s.Id, s.Version)));
            }

            // New cameras upload their local address unchanged, because there is no remote camera
            // to match them against.
            var telvonexWebSite = await siteClient.AddSiteAsync(site.Name, cameras.Select(ConvertToTelvonexWebCamera), credentials, ct);

            return new AddedInternetSite(telvonexWebSite.Id, telvonexWebSite.Version);
        }

        public async Task<int> ReplaceSiteAsync(Site site, IEnumerable<StoredCamera> cameras,
            TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(site);
            Parameter.RequiresNotNull(cameras);
            Parameter.RequiresNotNull(credentials);

            // The remote copy is fetched first so each stored camera can be matched to its remote
            // camera by serial number.
            var internetSite = await GetSiteAsync(site, credentials, ct);

            // A stored camera with no matching serial gets null here, which keeps its local
            // address.
            var telvonexWebCameras = cameras.Select((storedCamera) => ConvertToTelvonexWebCamera(storedCamera,
                internetSite.Cameras.FirstOrDefault((internetCamera) => internetCamera.SerialNumber == storedCamera.SerialNumber)))
                .ToList();

            // A site that has never been uploaded has a null InternetVersion, which is sent as 0.
            var telvonexWebSite = new Telvonex.Web.Sites.Site(site.InternetId, site.InternetVersion ?? 0, site.Name, telvonexWebCameras);

            // The integer from the client is passed back to the caller as is.
            return await siteClient.ReplaceSiteAsync(telvonexWebSite, credentials, ct);
        }

        public Task RemoveSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(site);
            Parameter.RequiresNotNull(credentials);

            return siteClient.RemoveSiteAsync(site.InternetId, site.InternetVersion ?? 0,
                credentials, ct);
        }

        public async Task<InternetSite> GetSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(site);
            Parameter.RequiresNotNull(credentials);

            var internetSite = await siteClient.GetSiteAsync(site.InternetId, credentials, ct);

            // Select is deferred, so the cameras are converted only when the returned site's
            // Cameras are enumerated.
            var internetCameras = internetSite.Cameras.Select((c) => new InternetCamera(c.SerialNumber, c.Name, c.VideoSource,c.ManualAddress,c.ManualPort, c.HostName, c.LocalAddress,
                                                        c.LocalPort, c.ExternalAddress, c.ExternalPort));

            // The remote version is used for both version arguments of InternetSite.
            return new InternetSite(internetSite.Id, internetSite.Version, internetSite.Version, internetSite.Name, internetCameras);
        }

        public async Task<IEnumerable<Site>> ListSitesAsync(TokenCredentials credentials, CancellationToken ct)
        {
            Parameter.RequiresNotNull(credentials, "credentials");

            var sites = await siteClient.ListSitesAsync(credentials, ct);

            // Remote listings have no local identity, so each Site gets Guid.Empty.
            return sites.Select((s) => new Site(s.Name, Guid.Empty, s.Id, s.Version));
        }

        private Camera ConvertToTelvonexWebCamera(StoredCamera camera)
        {
            Log.Info("Uploading manual address: {0}", camera.Address);

            return new Camera(camera.SerialNumber, camera.Name, camera.VideoSourceIndex, camera.Address, camera.Port);
        }

        private Camera ConvertToTelvonexWebCamera(StoredCamera camera, InternetCamera internetCamera)
        {
            var webAddress = camera.Address;

            // The domain suffix is compared case-insensitively. For example, with the setting
            // "remote.example", the address "Cam1.REMOTE.example" matches and uploads the remote
            // camera's ManualAddress in place of the local address.
            if (internetCamera != null &&
                camera.Address.EndsWith(domainNameSetting.Value, StringComparison.OrdinalIgnoreCase))
            {
                webAddress = internetCamera.ManualAddress;
            }

            Log.Info("Uploading manual address: {0}", webAddress);

            return new Camera(camera.SerialNumber, camera.Name, camera.VideoSourceIndex, webAddress, camera.Port);
        }
    }
}
