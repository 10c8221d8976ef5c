namespace Services.Components.Sites
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The sites and the current site, as the client sees them.
    /// </summary>
    [SingleInstance]
    public interface ISiteService
    {
        /// <summary>Gets the sites as the settings hold them now.</summary>
        IEnumerable<Site> Sites { get; }

        /// <summary>Gets or sets the current site; null when none is chosen.</summary>
        Site CurrentSite { get; set; }

        /// <summary>Adds a site with a new id.</summary>
        Site AddNewSite(string name, string internetId = null, int? internetVersion = null);

        /// <summary>Removes a site.</summary>
        void RemoveSite(Guid id);

        /// <summary>Reads the sites again.</summary>
        void RefreshSites();

        /// <summary>Gives the name, or the name with the first free number, so no site has it yet.</summary>
        string SuggestNewSiteName(string name);
    }

    internal class SiteService : ISiteService
    {
        #region Dependencies

        private readonly ISiteListSettingService siteListSettingService;

        #endregion

        public SiteService(ISiteListSettingService siteListSettingService)
        {
            Parameter.RequiresNotNull(siteListSettingService, "siteListSettingService");
            this.siteListSettingService = siteListSettingService;
            this.RefreshSites();
        }

        public IEnumerable<Site> Sites
        {
            get { return this.siteListSettingService.Sites; }
        }

        public Site CurrentSite
        {
            get { return this.siteListSettingService.CurrentSite; }
            set { this.siteListSettingService.SetCurrentSite(value); }
        }

        public Site AddNewSite(string name, string internetId = null, int? internetVersion = null)
        {
            var site = new Site(name, Guid.NewGuid(), internetId, internetVersion);
            this.siteListSettingService.AddSite(site);
            this.RefreshSites();
            return site;
        }

        public void RemoveSite(Guid id)
        {
            this.siteListSettingService.RemoveSite(id);
            this.RefreshSites();
        }

        public void RefreshSites()
        {
            Log.Info("Sites: {0}", this.Sites.Count());
        }

        public string SuggestNewSiteName(string name)
        {
            var sites = this.Sites.ToList();
            var suggestion = name;
            for (var number = 2; sites.Any(s => string.Equals(s.Name, suggestion, StringComparison.CurrentCultureIgnoreCase)); number++)
            {
                suggestion = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", name, number);
            }

            return suggestion;
        }
    }
}
