namespace Core.Components.Settings.Private
{
    using System.IO;

    /// <summary>
    ///     Reads and writes one settings file.
    /// </summary>
    public interface ISettingsFileHandler
    {
        /// <summary>Gets the path of the file.</summary>
        string FilePath { get; }

        /// <summary>Opens the file for writing, replacing it.</summary>
        TextWriter CreateTextWriter();

        /// <summary>Opens the file for reading.</summary>
        TextReader CreateTextReader();

        /// <summary>Tells whether the file exists.</summary>
        bool SettingsFileExists();

        /// <summary>Creates the folder of the file; false when it cannot.</summary>
        bool CreateSettingsPathIfNotExists();
    }

    /// <summary>The application settings file.</summary>
    public interface IApplicationSettingsFileHandler : ISettingsFileHandler
    {
    }

    /// <summary>The application's per-site settings file.</summary>
    public interface IApplicationSiteSettingsFileHandler : ISettingsFileHandler
    {
    }

    /// <summary>The user settings file.</summary>
    public interface IUserSettingsFileHandler : ISettingsFileHandler
    {
    }

    /// <summary>The user's per-site settings file.</summary>
    public interface IUserSiteSettingsFileHandler : ISettingsFileHandler
    {
    }
}
