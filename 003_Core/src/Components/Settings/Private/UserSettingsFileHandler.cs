/*
 * Settings file handler for the current user's application data folder and user settings file
 * name.
 */
namespace Core.Components.Settings.Private
{
    internal class UserSettingsFileHandler : SettingsFileHandler, IUserSettingsFileHandler
    {
        public UserSettingsFileHandler(ICurrentUserApplicationDataPath directoryPath, IUserSettingsFileName fileName) : base(directoryPath, fileName)
        {
        }
    }
}
