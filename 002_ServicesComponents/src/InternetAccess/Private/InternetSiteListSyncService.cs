/*
 * Brings the local site list in line with the sites fetched from the internet site service using
 * the given credentials. Three passes run in order over one fetched list: matched local sites get
 * their name and internet version updated, unmatched fetched sites are added, and local internet
 * sites absent from the fetch are removed. Sites are matched only by InternetId.
 */
namespace Services.Components.InternetAccess.Private {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Telvonex.Core.Logging;
	using Telvonex.Web.OAuth;
	using Services.Components.Cameras;
	using Services.Components.Sites;

	internal class InternetSiteListSyncService : IInternetSiteListSyncService {
		private readonly ISiteService siteService;
		private readonly ISiteListSettingService siteListSettingService;
		private readonly ICameraService cameraService;
		private readonly IInternetSiteService internetSiteService;

		public InternetSiteListSyncService(
			ISiteService siteService,
			ISiteListSettingService siteListSettingService,
			ICameraService cameraService,
			IInternetSiteService internetSiteService) {
			this.siteService = siteService;
			this.siteListSettingService = siteListSettingService;
			this.cameraService = cameraService;
			this.internetSiteService = internetSiteService;
		}

		public async Task SynchronizeSiteListAsync(TokenCredentials credentials, CancellationToken ct) {
			Log.Info("Start synchronizing site info.");
			IEnumerable<Site> internetSites = await internetSiteService.ListSitesAsync(credentials, ct);
			// Materialized once so all three passes enumerate the same fetched list.
			List<Site> internetSiteList = internetSites.ToList();

			Log.Info("{0} sites listed from SolmeBex.", internetSiteList.Count);
			Log.Info("Sites from SolmeBex:\n{0}", string.Join(", ", internetSiteList));

			UpdateNameAndInternetVersionInSiteList(internetSiteList);
			AddInternetSitesToSiteList(internetSiteList);
			RemoveInternetSitesFromSiteList(internetSiteList);
			Log.Info("End synchronizing site info.");
		}

		private void UpdateNameAndInternetVersionInSiteList(IEnumerable<Site> internetSites) {
			List<Site> sites = siteService.Sites.ToList();

			Log.Info("Sites in SiteService :\n{0}", string.Join(", ", sites));

			// With no current site the id is Guid.Empty, so the skip check below excludes only a
			// site whose id equals Guid.Empty.
			Guid currentSiteId = siteService.CurrentSite == null ? Guid.Empty : siteService.CurrentSite.Id;

			// Inner join on InternetId: fetched sites without a local match are left for the add
			// pass, and a local site matching several fetched entries yields one pair per entry.
			var sitesToUpdate = (from internetSite in internetSites
								 join site in sites on internetSite.InternetId equals site.InternetId
								 select new UpdatableSite(site, internetSite)).ToList();

			foreach (UpdatableSite updateSite in sitesToUpdate) {
				Log.Info("Site to Update:\n{0}", updateSite);
				// Skips the current site and pairs whose versions already agree; for example,
				// local version 3 against fetched 4 is updated, while 4 against 4 is not.
				if (updateSite.OldSite.Id != currentSiteId && !updateSite.HasSameVersion()) {
					Log.Info("Update site: {0} with info from site: {1}", updateSite.OldSite, updateSite.NewSite);
					UpdateSite(updateSite.OldSite, updateSite.NewSite);
				}
			}
		}

		private void UpdateSite(Site site, Site internetSite) {
			Log.Info("Updating site {0} with info from internet site {1}", site, internetSite);

			// Version info is stored before the rename, and both calls are keyed by the local
			// site's Id.
			siteListSettingService.SetInternetSiteInfo(site.Id, internetSite.InternetId, internetSite.InternetVersion);
			siteListSettingService.RenameSite(site.Id, internetSite.Name);
		}

		private class UpdatableSite {
			public UpdatableSite(Site oldSite, Site newSite) {
				OldSite = oldSite;
				NewSite = newSite;
			}

			public Site OldSite { get; private set; }

			public Site NewSite { get; private set; }

			public bool HasSameVersion() {
				return OldSite.InternetVersion == NewSite.InternetVersion;
			}

			public override string ToString() {
				return "OldSite: " + OldSite + ", NewSite: " + NewSite;
			}
		}

		private void AddInternetSitesToSiteList(IEnumerable<Site> internetSites) {
			// Snapshot taken after the update pass, so updated sites still match by InternetId and
			// are not added again.
			List<Site> sites = siteService.Sites.ToList();

			var sitesToAdd = (from internetSite in internetSites
							  where !sites.Contains(site => site.InternetId == internetSite.InternetId)
							  select internetSite).ToList();
			foreach (Site site in sitesToAdd) {
				Log.Info("Adding site: {0}", site);
				siteService.AddNewSite(
					site.Name,
					site.InternetId,
					site.InternetVersion);
			}
		}

		private void RemoveInternetSitesFromSiteList(IEnumerable<Site> internetSites) {
			// Only sites flagged IsInternetSite are candidates, so this pass leaves local sites
			// without that flag in place.
			var sitesToRemove = (from localSite in siteService.Sites
								 where localSite.IsInternetSite &&
									   !internetSites.Contains(internetSite => internetSite.InternetId == localSite.InternetId)
								 select localSite);

			foreach (Site site in sitesToRemove) {
				// The current site is kept only while the camera service is logged in; otherwise,
				// or when there is no current site, it is removed like any other.
				if (!cameraService.IsLoggedIn || siteService.CurrentSite == null || siteService.CurrentSite.Id != site.Id) {
					Log.Info("Removing site: {0}", site);
					siteService.RemoveSite(site.Id);
				}
			}
		}
	}
}
