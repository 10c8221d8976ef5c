namespace Core.Components.Settings
{
    /// <summary>
    ///     Reads and writes settings in the repository that their kind names.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>Reads the setting, or gives the default.</summary>
        T ReadSetting<T>(IReadSetting<T> setting, T defaultValue);

        /// <summary>Writes the setting.</summary>
        void WriteSetting<T>(IReadSetting<T> setting, T value);
    }
}
