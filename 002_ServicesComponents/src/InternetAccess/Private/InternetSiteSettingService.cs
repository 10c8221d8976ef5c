/*
 * Converts internet sites between the domain types and their XML-serializable form. The current
 * site is read from and written to a single setting, while the full set of stored sites goes
 * through the application site settings repository. Cameras are converted field by field in both
 * directions, and the typed addresses and ports pass through the serializable properties that
 * store them as strings.
 */
namespace Services.Components.InternetAccess.Private
{
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Core.Contracts;

    using Core.Components.Settings;
    using Services.Components.Settings;

    internal class InternetSiteSettingService : IInternetSiteSettingService
    {
        private readonly IApplicationSiteSettingsRepository applicationSiteSettingsRepository;

        private readonly IInternetSiteSetting internetSiteSetting;

        public InternetSiteSettingService(IApplicationSiteSettingsRepository applicationSiteSettingsRepository, IInternetSiteSetting internetSiteSetting)
        {
            this.applicationSiteSettingsRepository = applicationSiteSettingsRepository;
            this.internetSiteSetting = internetSiteSetting;
        }

        public InternetSite GetInternetSite()
        {
            // No stored site gives null instead of an exception.
            if (this.internetSiteSetting.Value == null)
            {
                // No current site, this can happen in the case of first use with internet camera site as default site
                return null;
            }

            InternetSiteSerializable serializedInternetSite = this.internetSiteSetting.Value;

            // Each stored camera is rebuilt through the checking InternetCamera constructor, so
            // one invalid camera makes the whole read throw.
            return new InternetSite(
                serializedInternetSite.Id,
                serializedInternetSite.Version,
                serializedInternetSite.LocalVersion,
                serializedInternetSite.Name,
                ConvertToInternetCamera(serializedInternetSite.Cameras.List));
        }

        public IEnumerable<StoredInternetSite> GetInternetSites()
        {
            return this.applicationSiteSettingsRepository.GetAllInternetSites();
        }

        public void SetInternetSite(InternetSite internetSite)
        {
            Parameter.RequiresNotNull(internetSite);

            this.internetSiteSetting.Value = new InternetSiteSerializable
            {
                Id = internetSite.Id,
                Name = internetSite.Name,
                Version = internetSite.Version,
                LocalVersion = internetSite.LocalVersion,
                Cameras = ConvertToInternetCameraSerializable(internetSite.Cameras)
            };
        }

        public void SetInternetSites(IEnumerable<StoredInternetSite> storedInternetSites)
        {
            Parameter.RequiresNotNull(storedInternetSites);
            // An empty sequence is rejected before anything is written.
            Parameter.Requires(storedInternetSites.Any());

            // Each site is wrapped with its SiteId; the Select is lazy, so conversion happens when
            // the repository enumerates it.
            this.applicationSiteSettingsRepository.WriteInternetSites(storedInternetSites.Select(site =>
                new InternetSiteSerializableData(
                    site.SiteId,
                    new InternetSiteSerializable
                        {
                            Id = site.Id,
                            Name = site.Name,
                            Version = site.Version,
                            LocalVersion = site.LocalVersion,
                            Cameras =
                                ConvertToInternetCameraSerializable(site.Cameras)
                        })));
        }

        /// <summary>
        /// Assigning the typed address and port properties turns them into strings, and a null
        /// address or port is stored as a null string.
        /// </summary>
        private static SerializableList<InternetCameraSerializable> ConvertToInternetCameraSerializable(IEnumerable<InternetCamera> cameras)
        {
            return new SerializableList<InternetCameraSerializable>(cameras.Select(c => new InternetCameraSerializable
            {
                SerialNumber = c.SerialNumber,
                VideoSourceIndex = c.VideoSource,
                Name = c.Name,
                HostName = c.HostName,
                LocalAddress = c.LocalAddress,
                LocalPort = c.LocalPort,
                ExternalAddress = c.ExternalAddress,
                ExternalPort = c.ExternalPort,
                ManualAddress = c.ManualAddress,
                ManualPort = c.ManualPort
            }));
        }

        private static IEnumerable<InternetCamera> ConvertToInternetCamera(IEnumerable<InternetCameraSerializable> camerasToConvert)
        {
            // ToList runs the conversion and its checks once here instead of on every enumeration
            // by callers.
            return camerasToConvert.Select(camera => new InternetCamera(camera)).ToList();
        }
    }
}
