namespace Core.Components.Settings.Private
{
    using System.Xml.Linq;

    /// <summary>
    ///     Migrates a settings document written by an older version of the program.
    /// </summary>
    public interface ISettingsUpgradeService
    {
        /// <summary>Gives the document migrated to the current version.</summary>
        XDocument Upgrade(XDocument settings, string description, int fromVersion, int currentVersion);
    }
}
