namespace Core.Components.Settings.Private
{
    /// <summary>
    ///     Repository of the application's per-site settings, one group a site.
    /// </summary>
    internal class ApplicationSiteSettingsRepository : GroupedSettingsRepository, IApplicationSiteSettingsRepository
    {
        /// <summary>
        ///     Description in settingsfile.
        /// </summary>
        public const string SettingsDescription = "ApplicationSiteSettings";

        public ApplicationSiteSettingsRepository(
            IApplicationSiteSettingsFileHandler settingsFileHandler,
            ISettingsSerializer settingsSerializer,
            ISettingsUpgradeService settingsUpgradeService,
            ISettingsVersion settingsVersion,
            ICurrentSettingsGroupSetting currentSettingsGroupSetting)
            : base(settingsFileHandler, settingsSerializer, settingsUpgradeService, settingsVersion, currentSettingsGroupSetting.Value.Name, currentSettingsGroupSetting.Value.Id)
        {
            this.Description = SettingsDescription;
        }
    }
}
