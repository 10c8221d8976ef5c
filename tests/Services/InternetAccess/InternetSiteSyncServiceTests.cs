namespace Tests.Services.InternetAccess
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.InternetAccess;
    using global::Services.Components.InternetAccess.OAuth;
    using global::Services.Components.Sites;

    using Telvonex.Web.OAuth;
    using Telvonex.Web.Sites;

    using Xunit;

    using Site = global::Services.Components.Sites.Site;

    public class InternetSiteSyncServiceTests
    {
        /// <summary>
        ///     The local site is uploaded; then a camera added in the cloud comes down, a camera
        ///     removed locally goes up, and a site added in the cloud joins the site list.
        /// </summary>
        [Fact]
        public async Task LocalAndCloudSitesAndCamerasReachTheSameStateBothWays()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var sites = container.Resolve<ISiteService>();
                sites.CurrentSite = sites.AddNewSite("Harbour");
                var cameras = container.Resolve<ICameraListSettingService>();
                var entrance = new StoredCamera(CameraId.NewId(), "Entrance", "127.0.0.1", 8601, "ACCC61", 0);
                cameras.AddRange(new[] { entrance });
                var sync = container.Resolve<IInternetSiteSyncService>();
                var cloud = container.Resolve<ISiteClient>();

                // The first full sync uploads the current site and gives it the InternetId read
                // next.
                await sync.SynchronizeAsync(false, CancellationToken.None);
                var id = sites.CurrentSite.InternetId;
                var uploaded = await cloud.GetSiteAsync(id, token, CancellationToken.None);
                Assert.Equal("ACCC61", uploaded.Cameras.Single().SerialNumber);

                var yard = new Telvonex.Web.Sites.Camera("ACCC62", "Yard", 0, "127.0.0.1", 8602);
                // The cloud copy is replaced with version 1 and a second camera, as if changed
                // elsewhere.
                await cloud.ReplaceSiteAsync(new Telvonex.Web.Sites.Site(id, 1, "Harbour", uploaded.Cameras.Concat(new[] { yard })), token, CancellationToken.None);
                // With false, the cloud's change comes down, and Yard is added after the existing
                // Entrance.
                await sync.SynchronizeCurrentSiteAsync(false, CancellationToken.None);
                Assert.Equal(new[] { "Entrance", "Yard" }, cameras.Cameras.Select(c => c.Name));

                cameras.RemoveRange(new[] { entrance.Id });
                // With true, the local removal of Entrance is pushed up.
                await sync.SynchronizeCurrentSiteAsync(true, CancellationToken.None);
                var pushed = await cloud.GetSiteAsync(id, token, CancellationToken.None);
                Assert.Equal(new[] { "ACCC62" }, pushed.Cameras.Select(c => c.SerialNumber));
                // The cloud version and the one recorded on the local site agree after the push.
                Assert.Equal(3, pushed.Version);
                Assert.Equal(3, sites.CurrentSite.InternetVersion);

                // This site exists only in the cloud until the site list is synchronized.
                await cloud.AddSiteAsync("Depot", new Telvonex.Web.Sites.Camera[0], token, CancellationToken.None);
                await sync.SynchronizeSiteListAsync(CancellationToken.None);
                // Names are sorted because the order of the site list is not fixed here.
                Assert.Equal(new[] { "Depot", "Harbour" }, sites.Sites.Where(s => s.IsInternetSite).Select(s => s.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task ARefusedTokenIsRemovedAndTheSitesAreLeftAsTheyWere()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var tokens = container.Resolve<ITokenCredentialsService>();
                // Keeps the real secret and client but uses a token string the cloud does not
                // know.
                tokens.StoreCredentials(new TokenCredentials("unknown", token.Secret, token.Client));
                var sites = container.Resolve<ISiteService>();
                sites.CurrentSite = sites.AddNewSite("Harbour");

                await container.Resolve<IInternetSiteSyncService>().SynchronizeAsync(false, CancellationToken.None);

                // The refused token is removed, and the site is not turned into an internet site.
                Assert.False(tokens.HasCredentials);
                Assert.False(sites.Sites.Single().IsInternetSite);
            }
        }
    }
}
