namespace Core.Components.Settings.Private
{
    /// <summary>
    ///     Service to locate settings and serializations depending on the active site by the currentSettingsGroup.
    /// </summary>
    internal class SettingsSiteService : ISettingsSiteService
    {
        // ReSharper disable MemberCanBePrivate.Global
        #region Constants

        /// <summary>
        ///     The default application settings site directory.
        /// </summary>
        // ReSharper restore MemberCanBePrivate.Global
        private const string DefaultSiteName = "default";
        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsSiteService"/> class.
        /// </summary>
        public SettingsSiteService()
        {
            // Starts with the default site until CurrentSiteName is assigned.
            this.CurrentSiteName = DefaultSiteName;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the current site name.
        /// </summary>
        public string CurrentSiteName { get; set; }
        #endregion
    }
}
