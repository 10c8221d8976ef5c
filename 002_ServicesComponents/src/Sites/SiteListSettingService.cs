/*
 * Keeps the site list as one application setting holding settings groups. The current site is kept
 * as a separate copy of one group in another setting. Each list change copies the list under a
 * lock, applies the change and writes the whole list back. Changes to a site also update the
 * current copy when the ids match. Choosing, renaming or removing a site is passed on to the user
 * and application site settings repositories, so their settings groups follow. Sites and groups
 * are converted field by field in both directions.
 */
namespace Services.Components.Sites
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Core.Components.Settings;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The saved sites.
    /// </summary>
    public interface ISiteListSetting : IReadWriteSetting<SerializableList<SettingsGroupSerializable>>
    {
    }

    /// <summary>
    ///     Keeps the site list and the current site in the settings, and each site's settings group
    ///     in the site settings files.
    /// </summary>
    public interface ISiteListSettingService
    {
        /// <summary>Gets the saved sites.</summary>
        IEnumerable<Site> Sites { get; }

        /// <summary>Gets the current site, or null when none is chosen.</summary>
        Site CurrentSite { get; }

        /// <summary>Adds a site to the list.</summary>
        void AddSite(Site site);

        /// <summary>Makes the site the current one, whose settings group is read and written.</summary>
        void SetCurrentSite(Site site);

        /// <summary>Renames a site and its settings group.</summary>
        void RenameSite(Guid id, string name);

        /// <summary>Removes a site and its settings group.</summary>
        void RemoveSite(Guid id);

        /// <summary>Links a site to its cloud counterpart.</summary>
        void SetInternetSiteInfo(Guid id, string internetId, int? internetVersion);
    }

    /// <summary>
    /// The default value is an empty list, so a first run starts with no sites.
    /// </summary>
    internal class SiteListSetting : ApplicationSetting<SerializableList<SettingsGroupSerializable>>, ISiteListSetting
    {
        public SiteListSetting()
            : base(new SerializableList<SettingsGroupSerializable>())
        {
        }
    }

    internal class SiteListSettingService : ISiteListSettingService
    {
        #region Dependencies

        private readonly ISiteListSetting siteListSetting;
        private readonly ICurrentSettingsGroupSetting currentSettingsGroupSetting;
        private readonly IUserSiteSettingsRepository userSiteSettingsRepository;
        private readonly IApplicationSiteSettingsRepository applicationSiteSettingsRepository;

        #endregion

        /// <summary>
        /// Guards the read-copy-write in Change, so two concurrent changes cannot both start from
        /// the same old list and lose one of them. The current-site setting and the repositories
        /// are not covered by this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        public SiteListSettingService(
            ISiteListSetting siteListSetting,
            ICurrentSettingsGroupSetting currentSettingsGroupSetting,
            IUserSiteSettingsRepository userSiteSettingsRepository,
            IApplicationSiteSettingsRepository applicationSiteSettingsRepository)
        {
            Parameter.RequiresNotNull(siteListSetting, "siteListSetting");
            Parameter.RequiresNotNull(currentSettingsGroupSetting, "currentSettingsGroupSetting");
            Parameter.RequiresNotNull(userSiteSettingsRepository, "userSiteSettingsRepository");
            Parameter.RequiresNotNull(applicationSiteSettingsRepository, "applicationSiteSettingsRepository");
            this.siteListSetting = siteListSetting;
            this.currentSettingsGroupSetting = currentSettingsGroupSetting;
            this.userSiteSettingsRepository = userSiteSettingsRepository;
            this.applicationSiteSettingsRepository = applicationSiteSettingsRepository;
        }

        public IEnumerable<Site> Sites
        {
            // ToList makes a snapshot, so a caller enumerating it is not affected by later
            // changes.
            get { return this.siteListSetting.Value.List.Select(ToSite).ToList(); }
        }

        public Site CurrentSite
        {
            get
            {
                var current = this.currentSettingsGroupSetting.Value;
                // A current group whose id is Guid.Empty is read as no current site.
                return current.Id == Guid.Empty ? null : ToSite(current);
            }
        }

        public void AddSite(Site site)
        {
            Parameter.RequiresNotNull(site, "site");
            Log.Info("Adding site {0}", site);
            // Ids are not checked here, so a second site with the same id is added as another
            // entry. ChangeSite and RemoveSite then act on every entry with that id.
            this.Change(list => list.Add(ToGroup(site)));
        }

        public void SetCurrentSite(Site site)
        {
            Log.Info("Current site: {0}", site);
            // A null site means choosing none: an empty group is stored, and its id and name are
            // passed to both repositories. The repositories are told only after the setting is
            // written.
            var group = site == null ? new SettingsGroupSerializable() : ToGroup(site);
            this.currentSettingsGroupSetting.Value = group;
            this.userSiteSettingsRepository.SetSettingsGroup(group.Id, group.Name);
            this.applicationSiteSettingsRepository.SetSettingsGroup(group.Id, group.Name);
        }

        public void RenameSite(Guid id, string name)
        {
            Log.Info("Renaming site {0} to {1}", id, name);
            // An id that is not in the list leaves the list unchanged, but the repositories are
            // still asked to rename.
            this.ChangeSite(id, group => group.Name = name);
            this.userSiteSettingsRepository.RenameSettingsGroup(id, name);
            this.applicationSiteSettingsRepository.RenameSettingsGroup(id, name);
        }

        public void RemoveSite(Guid id)
        {
            Log.Info("Removing site {0}", id);
            // RemoveAll drops every group with the id. For an unknown id, the unchanged list is
            // still written back.
            this.Change(list => list.RemoveAll(group => group.Id == id));
            this.userSiteSettingsRepository.RemoveSettingsGroup(id);
            this.applicationSiteSettingsRepository.RemoveSettingsGroup(id);
            // The current site is cleared through SetCurrentSite(null), so the repositories also
            // switch to the empty group. Otherwise they would stay pointed at the removed one.
            if (this.currentSettingsGroupSetting.Value.Id == id)
            {
                this.SetCurrentSite(null);
            }
        }

        public void SetInternetSiteInfo(Guid id, string internetId, int? internetVersion)
        {
            // Only the cloud link changes. The repositories are not told, because the group's id
            // and name stay the same.
            this.ChangeSite(
                id,
                group =>
                {
                    group.InternetId = internetId;
                    group.InternetVersion = internetVersion;
                });
        }

        /// <summary>
        ///     Changes the site in the list and, when it is the current one, the current site too.
        /// </summary>
        private void ChangeSite(Guid id, Action<SettingsGroupSerializable> change)
        {
            // ForEach applies the change to each group in the list that has the id.
            this.Change(list => list.Where(group => group.Id == id).ToList().ForEach(change));
            var current = this.currentSettingsGroupSetting.Value;
            if (current.Id == id)
            {
                // The current site is stored separately from the list, so the same change is
                // applied to it and written back. Without this, the current copy would keep the
                // old name or cloud link.
                change(current);
                this.currentSettingsGroupSetting.Value = current;
            }
        }

        private void Change(Action<List<SettingsGroupSerializable>> change)
        {
            lock (this.syncRoot)
            {
                // The change is made on a new list built from the stored one. Assigning the new
                // list back to the setting is what stores the change.
                var list = new SerializableList<SettingsGroupSerializable>(this.siteListSetting.Value.List);
                change(list.List);
                this.siteListSetting.Value = list;
            }
        }

        private static Site ToSite(SettingsGroupSerializable group)
        {
            return new Site(group.Name, group.Id, group.InternetId, group.InternetVersion);
        }

        private static SettingsGroupSerializable ToGroup(Site site)
        {
            // Every field is carried over, so converting with ToGroup and back with ToSite gives
            // the same name, id, cloud id and cloud version.
            return new SettingsGroupSerializable { Id = site.Id, Name = site.Name, InternetId = site.InternetId, InternetVersion = site.InternetVersion };
        }
    }
}
