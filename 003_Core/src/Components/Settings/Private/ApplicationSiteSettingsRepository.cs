namespace Core.Components.Settings.Private
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Telvonex.Core.Logging;

    /// <summary>
    ///     Repository of the application's per-site settings, one group a site.
    /// </summary>
    internal class ApplicationSiteSettingsRepository : GroupedSettingsRepository, IApplicationSiteSettingsRepository
    {
        /// <summary>
        ///     Description in settingsfile.
        /// </summary>
        public const string SettingsDescription = "ApplicationSiteSettings";

        public ApplicationSiteSettingsRepository(
            IApplicationSiteSettingsFileHandler settingsFileHandler,
            ISettingsSerializer settingsSerializer,
            ISettingsUpgradeService settingsUpgradeService,
            ISettingsVersion settingsVersion,
            ICurrentSettingsGroupSetting currentSettingsGroupSetting)
            : base(settingsFileHandler, settingsSerializer, settingsUpgradeService, settingsVersion, currentSettingsGroupSetting.Value.Name, currentSettingsGroupSetting.Value.Id)
        {
            this.Description = SettingsDescription;
        }

        public IDictionary<Guid, T> ReadSettingOfAllGroups<T>(string settingName)
        {
            lock (this.SyncRoot)
            {
                var result = new Dictionary<Guid, T>();
                foreach (var group in this.GetAllGroupElements())
                {
                    T value;
                    if (this.TryDeserialize(group.Element(settingName), out value))
                    {
                        result[Guid.Parse(group.Attribute("id").Value)] = value;
                    }
                }

                return result;
            }
        }

        public T ReadSetting<T>(Guid groupId, string settingName, T defaultValue)
        {
            lock (this.SyncRoot)
            {
                var group = this.GetGroupElementById(groupId);
                T value;
                return group != null && this.TryDeserialize(group.Element(settingName), out value) ? value : defaultValue;
            }
        }

        public void WriteSetting<T>(Guid groupId, string groupName, string settingName, T settingsValue)
        {
            lock (this.SyncRoot)
            {
                this.WriteSetting(this.GetGroupElementById(groupId) ?? this.CreateSettingsRootElement(groupId, groupName), settingName, settingsValue);
                this.Save();
            }
        }

        private bool TryDeserialize<T>(XElement setting, out T value)
        {
            value = default(T);
            if (setting == null)
            {
                return false;
            }

            try
            {
                value = this.SettingsSerializer.Deserialize<T>(InnerXml(setting));
                return true;
            }
            catch (InvalidCastException e)
            {
                Log.Warn("The setting {0} could not be deserialized: {1}", setting.Name, e);
                return false;
            }
        }
    }
}
