namespace Core.Components.Settings
{
    using System;

    using Telvonex.Core.DependencyInjection;

    /// <summary>
    ///     Settings kept by name in one XML settings file.
    /// </summary>
    public interface ISettingsRepository
    {
        /// <summary>Gets the description written in the file.</summary>
        string Description { get; }

        /// <summary>Reads a setting, or gives the default when it is absent or unreadable.</summary>
        T ReadSetting<T>(string settingName, T defaultValue);

        /// <summary>Reads the XML of a setting, or null.</summary>
        string ReadSetting(string settingName);

        /// <summary>Writes a setting and saves the file; null removes it.</summary>
        void WriteSetting<T>(string settingName, T settingsValue);

        /// <summary>Loads the file, upgrading or resetting it as needed.</summary>
        void Load();

        /// <summary>Saves the file.</summary>
        void Save();

        /// <summary>Replaces the settings with an empty document and saves it.</summary>
        void Reset();
    }

    /// <summary>
    ///     Settings kept per group (site) in one XML settings file.
    /// </summary>
    public interface IGroupedSettingsRepository : ISettingsRepository
    {
        /// <summary>Makes the group the one that settings are read from and written to.</summary>
        void SetSettingsGroup(Guid id, string name);

        /// <summary>Renames a group.</summary>
        void RenameSettingsGroup(Guid id, string newGroupName);

        /// <summary>Removes a group and its settings.</summary>
        void RemoveSettingsGroup(Guid id);
    }

    /// <summary>
    ///     The application settings file.
    /// </summary>
    [SingleInstance]
    public interface IApplicationSettingsRepository : ISettingsRepository
    {
    }

    /// <summary>
    ///     The settings file of the current user.
    /// </summary>
    [SingleInstance]
    public interface IUserSettingsRepository : ISettingsRepository
    {
    }

    /// <summary>
    ///     The per-site settings file of the current user.
    /// </summary>
    [SingleInstance]
    public interface IUserSiteSettingsRepository : IGroupedSettingsRepository
    {
    }

    /// <summary>
    ///     The per-site application settings file.
    /// </summary>
    [SingleInstance]
    public interface IApplicationSiteSettingsRepository : IGroupedSettingsRepository
    {
    }
}
