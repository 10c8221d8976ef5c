/*
 * Signs in to the cloud fixture, adds two sites through ISiteClient and checks that
 * IInternetCameraDownloadService copies them into IInternetSiteStore and the site settings. A
 * second container then shows that the site settings outlast the first container, that a download
 * fills the store and that Cancel empties it.
 */
namespace Tests.Services.CameraDiscovery
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.CameraDiscovery.InternetCameras;
    using global::Services.Components.InternetAccess;

    using Telvonex.Web.Sites;

    using Tests.Services.InternetAccess;

    using Xunit;

    public class InternetCameraDownloadServiceTests
    {
        /// <summary>
        ///     An update brings the user's cloud sites into the site list, the store and each site's
        ///     settings, and the next update fetches a site changed in the cloud again; a download in
        ///     a new container starts from those settings.
        /// </summary>
        [Fact]
        public async Task TheUsersCloudSitesAreFetchedIntoTheStoreAndTheSiteSettings()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                // Every cloud call that adds or replaces a site is made with the token from this
                // sign-in.
                var token = Cloud.SignIn(container);
                var cloud = container.Resolve<ISiteClient>();
                var harbour = await cloud.AddSiteAsync("Harbour", new[] { new Camera("ACCC71", "Entrance", 0, "127.0.0.1", 8701) }, token, CancellationToken.None);
                await cloud.AddSiteAsync("Depot", new[] { new Camera("ACCC72", "Yard", 1, "127.0.0.1", 8702) }, token, CancellationToken.None);

                var update = container.Resolve<IInternetCameraDownloadService>();
                await update.UpdateAsync();

                var stored = container.Resolve<IInternetSiteStore>().GetSites().OrderBy(s => s.Name).ToList();
                Assert.Equal(new[] { "Depot", "Harbour" }, stored.Select(s => s.Name));
                // After sorting by name Depot comes first, so this checks that its camera's video
                // source of 1 was kept.
                Assert.Equal(1, stored[0].Cameras.Single().VideoSource);

                // Harbour is replaced under its id and version with a different camera, so the
                // next update has to fetch it again instead of keeping ACCC71.
                await cloud.ReplaceSiteAsync(new Site(harbour.Id, harbour.Version, "Harbour", new[] { new Camera("ACCC73", "Quay", 0, "127.0.0.1", 8703) }), token, CancellationToken.None);
                await update.UpdateAsync();
                Assert.Equal("ACCC73", container.Resolve<IInternetSiteStore>().GetSites().Single(s => s.Name == "Harbour").Cameras.Single().SerialNumber);
            }

            using (var container = Container.Build())
            {
                // Although the container is new, the site settings are expected to hold the latest
                // camera of each site, ACCC72 and ACCC73.
                Assert.Equal(new[] { "ACCC72", "ACCC73" }, container.Resolve<IInternetSiteSettingService>().GetInternetSites().Select(s => s.Cameras.Single().SerialNumber).OrderBy(s => s));
                var download = container.Resolve<IInternetCameraDownloadService>();

                await download.DownloadAsync();
                Assert.Equal(2, container.Resolve<IInternetSiteStore>().GetSites().Count());

                // Cancel leaves the store empty, removing what the download added.
                download.Cancel();
                Assert.Empty(container.Resolve<IInternetSiteStore>().GetSites());
            }
        }
    }
}
