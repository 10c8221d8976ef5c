namespace Services.Components.InternetAccess
{
    using System.Collections.Generic;

    /// <summary>
    ///     Keeps the cloud copy of the sites in the site settings: the current site's, and each
    ///     site's.
    /// </summary>
    public interface IInternetSiteSettingService
    {
        /// <summary>Gives the current site's stored cloud copy, or null.</summary>
        InternetSite GetInternetSite();

        /// <summary>Gives the stored cloud copy of every site that has one.</summary>
        IEnumerable<StoredInternetSite> GetInternetSites();

        /// <summary>Stores the current site's cloud copy.</summary>
        void SetInternetSite(InternetSite internetSite);

        /// <summary>Stores the cloud copy of each site given; at least one.</summary>
        void SetInternetSites(IEnumerable<StoredInternetSite> storedInternetSites);
    }
}
