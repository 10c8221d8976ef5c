namespace Services.Components.InternetAccess.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Core.Components.Settings;

    using Services.Components.Cameras;

    /// <summary>
    ///     Reads and writes the settings of sites other than the current one: each site's settings
    ///     group holds its camera list and its cloud copy under their settings' names.
    /// </summary>
    internal static class ApplicationSiteSettingsRepositoryExtensions
    {
        private const string CameraListSettingName = nameof(CameraListSetting);
        private const string InternetSiteSettingName = nameof(InternetSiteSetting);

        /// <summary>Gives the stored cloud copy of every site that has one.</summary>
        public static IEnumerable<StoredInternetSite> GetAllInternetSites(this IApplicationSiteSettingsRepository repository)
        {
            return repository.ReadSettingOfAllGroups<InternetSiteSerializable>(InternetSiteSettingName)
                .Where(site => site.Value != null)
                .Select(site => new StoredInternetSite(
                    site.Key,
                    new InternetSite(site.Value.Id, site.Value.Version, site.Value.LocalVersion, site.Value.Name, site.Value.Cameras.List.Select(c => new InternetCamera(c)))))
                .ToList();
        }

        /// <summary>Gives the saved cameras of a site.</summary>
        public static IEnumerable<StoredCamera> GetCamerasForSite(this IApplicationSiteSettingsRepository repository, Guid siteId)
        {
            return repository.ReadSetting(siteId, CameraListSettingName, new SerializableList<CameraSerializable>()).List.Select(c => new StoredCamera(c)).ToList();
        }

        /// <summary>Writes each cloud copy into its site's settings.</summary>
        public static void WriteInternetSites(this IApplicationSiteSettingsRepository repository, IEnumerable<InternetSiteSerializableData> internetSites)
        {
            foreach (var site in internetSites)
            {
                repository.WriteSetting(site.SiteId, site.InternetSite.Name, InternetSiteSettingName, site.InternetSite);
            }
        }
    }
}
