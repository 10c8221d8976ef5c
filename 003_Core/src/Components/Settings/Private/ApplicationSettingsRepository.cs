namespace Core.Components.Settings.Private
{
    /// <summary>
    ///         Repository class to handle application settings as nested xml settings in xml files.
    ///     Implementation of the <see cref="IApplicationSettingsRepository" /> interface.
    /// </summary>
    internal class ApplicationSettingsRepository : SettingsRepository, IApplicationSettingsRepository
    {
        // ReSharper disable MemberCanBePrivate.Global
        // ReSharper disable NotAccessedField.Global

        #region Constants

        /// <summary>
        ///     Description in settingsfile.
        /// </summary>
        // ReSharper restore MemberCanBePrivate.Global
        public const string SettingsDescription = "ApplicationSettings";
        // ReSharper restore NotAccessedField.Global
        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationSettingsRepository" /> class.
        /// </summary>
        /// <param name="settingsFileHandler">
        ///     The settings file handler.
        /// </param>
        /// <param name="settingsSerializer">
        /// The settings serializer.
        /// </param>
        /// <param name="settingsUpgradeService">
        ///     Used to handle file settings version migration.
        /// </param>
        /// <param name="settingsVersion">
        /// The settings version.
        /// </param>
        public ApplicationSettingsRepository(IApplicationSettingsFileHandler settingsFileHandler, 
            ISettingsSerializer settingsSerializer,
            ISettingsUpgradeService settingsUpgradeService,
            ISettingsVersion settingsVersion)
            : base(settingsFileHandler, settingsSerializer, settingsUpgradeService, settingsVersion)
        {
            // The description is written into the file's root attributes by Reset and passed to
            // the upgrade service. It only labels the file, so changing it does not affect
            // reading.
            this.Description = SettingsDescription;
        }
        #endregion
    }
}
