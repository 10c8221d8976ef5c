namespace Core.Components.Settings.Private
{
    /// <summary>
    ///  Repository class to handle user settings as nested xml settings in xml files.
    /// </summary>
    internal class UserSiteSettingsRepository : GroupedSettingsRepository, IUserSiteSettingsRepository
    {
        // ReSharper disable MemberCanBePrivate.Global    
        // ReSharper disable NotAccessedField.Global
        #region Constants

        /// <summary>
        /// Description in settingsfile.
        /// </summary>

        // ReSharper restore MemberCanBePrivate.Global  
        public const string SettingsDescription = "UserSiteSettings";
        // ReSharper restore NotAccessedField.Global
        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserSiteSettingsRepository" /> class.
        /// </summary>
        /// <param name="settingsFileHandler">
        ///     The settings file handler.
        /// </param>
        /// <param name="settingsSerializer">
        ///     The settings serializer.
        /// </param>
        /// <param name="settingsUpgradeService">
        ///     Used to handle file settings version migration.
        /// </param>
        /// <param name="settingsVersion">
        /// The settings version.
        /// </param>
        /// <param name="currentSettingsGroupSetting">
        /// The current settings Group Setting.
        /// </param>
        public UserSiteSettingsRepository(
            IUserSiteSettingsFileHandler settingsFileHandler, 
            ISettingsSerializer settingsSerializer, 
            ISettingsUpgradeService settingsUpgradeService, 
            ISettingsVersion settingsVersion, 
            ICurrentSettingsGroupSetting currentSettingsGroupSetting)
            : base(settingsFileHandler, settingsSerializer, settingsUpgradeService, settingsVersion, currentSettingsGroupSetting.Value.Name, currentSettingsGroupSetting.Value.Id)
        {
            // The description is written into the file's root attributes by Reset and passed to
            // the upgrade service.
            this.Description = SettingsDescription;
        }
        #endregion
    }
}
