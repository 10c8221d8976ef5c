namespace Core.Components.Settings.Private
{
    using System;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     Keeps each setting under its type name in the repository that its kind names: per-site
    ///     application and user settings in the site files, then application and user settings.
    /// </summary>
    [SingleInstance]
    internal class SettingsService : ISettingsService
    {
        #region Dependencies

        private readonly Lazy<IApplicationSettingsRepository> applicationSettingsRepository;
        private readonly Lazy<IUserSettingsRepository> userSettingsRepository;
        private readonly Lazy<IUserSiteSettingsRepository> userSiteSettingsRepository;
        private readonly Lazy<IApplicationSiteSettingsRepository> applicationSiteSettingsRepository;

        #endregion

        /// <summary>
        ///     The repositories are lazy: the site repositories read the current-site setting,
        ///     which itself is read through this service.
        /// </summary>
        public SettingsService(
            Lazy<IApplicationSettingsRepository> applicationSettingsRepository,
            Lazy<IUserSettingsRepository> userSettingsRepository,
            Lazy<IUserSiteSettingsRepository> userSiteSettingsRepository,
            Lazy<IApplicationSiteSettingsRepository> applicationSiteSettingsRepository)
        {
            this.applicationSettingsRepository = applicationSettingsRepository;
            this.userSettingsRepository = userSettingsRepository;
            this.userSiteSettingsRepository = userSiteSettingsRepository;
            this.applicationSiteSettingsRepository = applicationSiteSettingsRepository;
        }

        public T ReadSetting<T>(IReadSetting<T> setting, T defaultValue)
        {
            Parameter.RequiresNotNull(setting, "setting");
            return this.RepositoryOf(setting).ReadSetting(setting.GetType().Name, defaultValue);
        }

        public void WriteSetting<T>(IReadSetting<T> setting, T value)
        {
            Parameter.RequiresNotNull(setting, "setting");
            this.RepositoryOf(setting).WriteSetting(setting.GetType().Name, value);
        }

        private ISettingsRepository RepositoryOf<T>(IReadSetting<T> setting)
        {
            if (setting is IApplicationSiteSetting<T>)
            {
                return this.applicationSiteSettingsRepository.Value;
            }

            if (setting is IUserSiteSetting<T>)
            {
                return this.userSiteSettingsRepository.Value;
            }

            if (setting is IApplicationSetting<T>)
            {
                return this.applicationSettingsRepository.Value;
            }

            if (setting is IUserSetting<T>)
            {
                return this.userSettingsRepository.Value;
            }

            throw Asserter.FailException("The setting {0} is of no known kind.", setting.GetType());
        }
    }
}
