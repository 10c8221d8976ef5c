namespace Core.Components.Settings.Private
{
    using Telvonex.Core;
    using Telvonex.Core.Contracts;

    /// <summary>
    ///     A handler for common application settingsfiles.
    /// </summary>
    internal class ApplicationSettingsFileHandler : SettingsFileHandler, IApplicationSettingsFileHandler
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ApplicationSettingsFileHandler" /> class.
        /// </summary>
        /// <param name="directoryPath">
        ///     The directory path.
        /// </param>
        /// <param name="fileName">
        ///     The file Name.
        /// </param>
        public ApplicationSettingsFileHandler(IApplicationDataPath directoryPath, IApplicationSettingsFileName fileName) 
            : base(directoryPath, fileName)
        {
        }
        #endregion

    }
}
