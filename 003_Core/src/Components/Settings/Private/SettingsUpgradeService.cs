namespace Core.Components.Settings.Private
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    
    using Telvonex.Core;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;  
 
    /// <summary>
    /// Service to be able to handle migration of settings file content depending on different settings versions, since the settings content is saved to a file and will differ between versions of the application.
    /// </summary>
    [SingleInstance]
    internal class SettingsUpgradeService : ISettingsUpgradeService
    {
        #region Public Methods and Operators

        /// <summary>
        /// Perform version migration of a settings file.
        /// </summary>
        /// <param name="settings">
        /// The settings document to upgrade.
        /// </param>
        /// <param name="description">
        /// The description od the settings document.
        /// </param>
        /// <param name="fromVersion">
        /// The settings file version to migrate from.
        /// </param>
        /// <param name="currentVersion">
        /// The current version of the settings document.
        /// </param>
        /// <returns>
        /// The upgraded document.
        /// </returns>
        public XDocument Upgrade(XDocument settings, string description, int fromVersion, int currentVersion)
        {
            Log.Info("Upgrade from settings version {0}, to settings version {1} started.", fromVersion, currentVersion);
            
            // Documents older than version 2 are not migrated. They are replaced by an empty
            // document, so all their settings are lost.
            if (fromVersion < 2)
            {
                settings = CreateNewSettingsDocument(settings, description, fromVersion);
            }

            // Always write new version
            WriteVersionNumber(settings, currentVersion);

            Log.Info("Upgrade settings finished.");
            return settings;
        }
        #endregion

        #region Methods

        private static void WriteVersionNumber(XDocument settings, int version)
        {
            // Throws when the root has no version attribute. A document built by
            // CreateNewSettingsDocument always has one.
            if (settings.Root.Attribute("version") == null || settings.Root.Attribute("version").Value == null)
            {
                throw new FormatException("Settings file has no version number.");
            }

            settings.Root.Attribute("version").Value = version.ToString(CultureInfo.InvariantCulture);
        }

        private static XDocument CreateNewSettingsDocument(XDocument settings, string description, int fromVersion)
        {
            var settingsVersion = fromVersion.ToString(CultureInfo.InvariantCulture);
            var versionAttribute = new XAttribute("version", settingsVersion);
            var descriptionAttribute = new XAttribute("description", description);

            settings = new XDocument(
                new XDeclaration("1.0", "UTF-16", "yes"),
                new XElement("settings", versionAttribute, descriptionAttribute));

            return settings;
        }
        #endregion
    }
}
