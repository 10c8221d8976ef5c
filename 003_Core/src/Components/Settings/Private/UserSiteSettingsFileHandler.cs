namespace Core.Components.Settings.Private
{
    using Telvonex.Core;
    using Telvonex.Core.Contracts;

    /// <summary>
    ///     A handler for user site settingsfiles.
    /// </summary>
    internal class UserSiteSettingsFileHandler : SettingsFileHandler, IUserSiteSettingsFileHandler
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserSiteSettingsFileHandler" /> class.
        /// </summary>
        /// <param name="directoryPath">
        ///     The directory path.
        /// </param>
        /// <param name="fileName">
        ///     The file Name.
        /// </param>
        public UserSiteSettingsFileHandler(ICurrentUserApplicationDataPath directoryPath, IUserSiteSettingsFileName fileName)
            : base(directoryPath, fileName)
        {
        }
        #endregion
    }
}
