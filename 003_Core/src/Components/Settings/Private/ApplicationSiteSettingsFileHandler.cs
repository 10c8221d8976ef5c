/*
 * Settings file handler for the application data folder and site settings file name; all behavior
 * is inherited.
 */
namespace Core.Components.Settings.Private
{
    internal class ApplicationSiteSettingsFileHandler : SettingsFileHandler, IApplicationSiteSettingsFileHandler
    {
        public ApplicationSiteSettingsFileHandler(IApplicationDataPath directoryPath, IApplicationSiteSettingsFileName fileName) : base(directoryPath, fileName)
        {
        }
    }
}
