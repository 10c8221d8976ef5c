namespace Core.Components.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Core.Components.Settings.Private;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     Repository class to handle settings as nested xml settings in xml files.
    /// </summary>
    public class GroupedSettingsRepository : SettingsRepository, IGroupedSettingsRepository
    {
        #region Constants

        /// <summary>
        /// The group element and attribute names must match the "group" element that the base class
        /// creates and reads.
        /// </summary>
        private const string Group = "group";

        private const string Id = "id";

        private const string Name = "name";

        #endregion

        #region Fields

        private Guid currentGroupId;

        private string currentGroupName;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="GroupedSettingsRepository" /> class.
        /// </summary>
        /// <param name="settingsFileHandler">
        ///     The settings file handler.
        /// </param>
        /// <param name="settingsSerializer">
        ///     The settings serializer.
        /// </param>
        /// <param name="settingsUpgradeService">
        ///     Used to handle file settings version migration.
        /// </param>
        /// <param name="settingsVersion">
        /// The settings version.
        /// </param>
        /// <param name="currentSettingsGroupName">
        /// The current SettingsGroupName
        /// </param>
        /// <param name="currentSettingsGroupId">
        /// The current SettingsGroupId
        /// </param>
        public GroupedSettingsRepository(
            ISettingsFileHandler settingsFileHandler, 
            ISettingsSerializer settingsSerializer, 
            ISettingsUpgradeService settingsUpgradeService, 
            ISettingsVersion settingsVersion, 
            string currentSettingsGroupName, 
            Guid currentSettingsGroupId)
            : base(settingsFileHandler, settingsSerializer, settingsUpgradeService, settingsVersion)
        {
            this.currentGroupId = currentSettingsGroupId;
            this.currentGroupName = currentSettingsGroupName;
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The set settings group.
        /// </summary>
        /// <param name="id">
        ///     The id.
        /// </param>
        /// <param name="name">
        ///     The name.
        /// </param>
        public void SetSettingsGroup(Guid id, string name)
        {
            lock (this.SyncRoot)
            {
                this.currentGroupId = id;
                this.currentGroupName = name;
            }
        }

        /// <summary>
        /// The rename settings group.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="newGroupName">
        /// The name.
        /// </param>
        public void RenameSettingsGroup(Guid id, string newGroupName)
        {
            // Lock as early as possible, since any other method might edit the settings tree.
            lock (this.SyncRoot)
            {
                // The SettingsDoc getter already loads on first access and never returns null in
                // the shown code, so this branch does not run.
                if (this.SettingsDoc == null)
                {
                    this.Load();
                }

                // When no group has this id, nothing changes, but the file is saved anyway.
                XElement group = this.GetGroupElementById(id);

                if (group != null)
                {
                    // Throws NullReferenceException if the matching group has no name attribute.
                    group.Attribute(Name).Value = newGroupName;
                }

                this.Save();
            }
        }

        /// <summary>
        /// The remove settings group.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        public void RemoveSettingsGroup(Guid id)
        {
            // Lock as early as possible, since any other method might edit the settings tree.
            lock (this.SyncRoot)
            {
                if (this.SettingsDoc == null)
                {
                    this.Load();
                }

                XElement group = this.GetGroupElementById(id);

                if (group != null)
                {
                    group.Remove();
                }
                
                this.Save();
            }
        }
        #endregion

        #region Methods

        protected override XElement GetSettingsRootElement()
        {
            lock (this.SyncRoot)
            {
                return this.GetGroupElementById(this.currentGroupId);
            }
        }

        /// <summary>
        /// With Guid.Empty as the current id no group is created, so the base WriteSetting logs an
        /// error and drops the value.
        /// </summary>
        protected override void CreateSettingsRootElement()
        {
            lock (this.SyncRoot)
            {
                if (this.currentGroupId != Guid.Empty)
                {
                    this.CreateSettingsRootElement(this.currentGroupId, this.currentGroupName);
                }
            }
        }

        protected XElement CreateSettingsRootElement(Guid id, string name)
        {
            lock (this.SyncRoot)
            {
                // The Guid attribute is written in its default "D" format. That matches
                // id.ToString() in GetGroupElementById, so the two must keep the same format.
                var idAttribute = new XAttribute(Id, id);
                var nameAttribute = new XAttribute(Name, name);
                var groupElement = new XElement(Group, idAttribute, nameAttribute);

                this.SettingsDoc.Root.Add(groupElement);
                return groupElement;
            }
        }

        protected XElement GetGroupElementById(Guid id)
        {
            // Every group element must carry an id attribute. A group without one, such as one
            // added by the base class, makes this lookup throw.
            return this.SettingsDoc.Root.Elements(Group).FirstOrDefault(group => id.ToString().Equals(group.Attribute(Id).Value));
        }

        protected IEnumerable<XElement> GetAllGroupElements()
        {
            return this.SettingsDoc.Root.Elements(Group);
        }

        /// <summary>
        /// Writes into the given container and does not save; the caller is responsible for Save.
        /// </summary>
        protected void WriteSetting<T>(XContainer rootElement, string settingName, T settingsValue)
        {
            Parameter.RequiresNotNull(rootElement);
            lock (this.SyncRoot)
            {
                // Remove if existing
             
                XElement settingsElement = rootElement.Elements(settingName).FirstOrDefault();

                if (settingsElement != null)
                {
                    Log.Debug("Remove existing setting");
                    settingsElement.Remove();
                }

                // No need to handle null value, since we are already within the right settings section, always write null values.
                // Empty values will result in defaults later on, and the user value overwritten, if no write is made.               
                try
                {
                    var settingAsString = this.SettingsSerializer.Serialize(settingName, settingsValue);

                    settingsElement = new XElement(settingName, XElement.Parse(settingAsString));
                    rootElement.Add(settingsElement);
                }
                catch (InvalidCastException e)
                {
                    // Errors are only logged, and the old value has already been removed by this
                    // point.
                    Log.Error("Unable to serialize setting {0}", e);
                }
            }
        }
        #endregion
    }
}
