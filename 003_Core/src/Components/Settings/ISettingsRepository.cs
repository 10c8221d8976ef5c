namespace Core.Components.Settings
{
    using System;
    using System.Collections.Generic;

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
    ///     The per-site application settings file; besides the current site's group, the settings
    ///     of any site can be read and written by the site's id.
    /// </summary>
    [SingleInstance]
    public interface IApplicationSiteSettingsRepository : IGroupedSettingsRepository
    {
        /// <summary>Reads a setting from every group that holds it, by group id; unreadable ones are left out.</summary>
        IDictionary<Guid, T> ReadSettingOfAllGroups<T>(string settingName);

        /// <summary>Reads a setting of a group, or gives the default when the group or setting is absent or unreadable.</summary>
        T ReadSetting<T>(Guid groupId, string settingName, T defaultValue);

        /// <summary>Writes a setting into a group, made under the name when absent, and saves the file.</summary>
        void WriteSetting<T>(Guid groupId, string groupName, string settingName, T settingsValue);
    }
}
