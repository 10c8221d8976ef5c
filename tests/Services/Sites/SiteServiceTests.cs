/*
 * Site changes made through one container are read back by a later container from Container.Build.
 * Adding, renaming through the site list setting service and removing all show up there, as does
 * the choice of current site, so both services share the same stored list.
 */
namespace Tests.Services.Sites
{
    using System.Linq;

    using Autofac;

    using global::Services.Components.Sites;

    using Xunit;

    public class SiteServiceTests
    {
        [Fact]
        public void SitesAndTheCurrentSiteAreKeptInTheSettings()
        {
            Site harbour;
            using (var container = Container.BuildWithoutSettings())
            {
                var siteService = container.Resolve<ISiteService>();
                // A fresh container starts with no current site.
                Assert.Null(siteService.CurrentSite);
                harbour = siteService.AddNewSite("Harbour");
                var depot = siteService.AddNewSite("Depot", "cloud-7", 3);
                siteService.CurrentSite = harbour;
                // "Harbour" is already taken, so the suggested name gets " (2)" appended.
                Assert.Equal("Harbour (2)", siteService.SuggestNewSiteName("Harbour"));

                var siteList = container.Resolve<ISiteListSettingService>();
                // The rename goes through ISiteListSettingService rather than ISiteService, yet
                // the later ISiteService reports the new name.
                siteList.RenameSite(harbour.Id, "Old harbour");
                siteService.RemoveSite(depot.Id);
            }

            using (var container = Container.Build())
            {
                var siteService = container.Resolve<ISiteService>();
                Assert.Equal(new[] { "Old harbour" }, siteService.Sites.Select(s => s.Name));
                Assert.Equal(harbour.Id, siteService.CurrentSite.Id);
                Assert.Equal("Old harbour", siteService.CurrentSite.Name);
                // Harbour was added with only a name, unlike Depot, and reads back as not an
                // internet site.
                Assert.False(siteService.CurrentSite.IsInternetSite);
            }
        }
    }
}
