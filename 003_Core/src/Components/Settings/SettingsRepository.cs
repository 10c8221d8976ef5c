namespace Core.Components.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    using Core.Components.Settings.Private;

    using Telvonex.Core.Logging;

    /// <summary>
    ///     Basic implementation of the settings repository interfaces.
    /// </summary>
    public class SettingsRepository : ISettingsRepository
    {
        #region Fields

        /// <summary>
        /// All four collaborators are injected and never replaced, so one repository instance is
        /// bound to one file, one serializer and one target version for its whole life.
        /// </summary>
        private readonly ISettingsFileHandler settingsFileHandler;
        private readonly ISettingsUpgradeService settingsUpgradeService;
        private readonly ISettingsVersion currentSettingsVersion;
        /// <summary>
        /// Null until the first access of SettingsDoc, which loads the file lazily. Every member
        /// reads the document through that property, never through this field, except the null
        /// check inside the getter.
        /// </summary>
        private XDocument settingsDoc;
        /// <summary>
        /// One lock guards the document and every read, write, load and save. Members call each
        /// other while holding it, which works because Monitor locks are reentrant on the same
        /// thread.
        /// </summary>
        private readonly object syncRoot = new object();
        #endregion

        #region Construction
        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsRepository" /> class.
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
        public SettingsRepository(
            ISettingsFileHandler settingsFileHandler, 
            ISettingsSerializer settingsSerializer, 
            ISettingsUpgradeService settingsUpgradeService, 
            ISettingsVersion settingsVersion)
        {
            this.settingsFileHandler = settingsFileHandler;
            this.SettingsSerializer = settingsSerializer;
            this.settingsUpgradeService = settingsUpgradeService;
            this.currentSettingsVersion = settingsVersion;
            this.Description = string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        ///     Gets Settings file description for referencing the current settings file in case of broken lock or corrupt settings file.
        /// </summary>
        public string Description { get; protected set; }
        
        /// <summary>
        ///     Gets the object used to synchronize access to the settings.
        /// </summary>
        protected object SyncRoot
        {
            get
            {
                return this.syncRoot;
            }
        }

        /// <summary>
        /// Lazily loads on first access. Load assigns through the setter, and Reset inside Load
        /// also reads this getter. That stays correct because the field is already non-null by the
        /// time those inner reads happen.
        /// </summary>
        protected XDocument SettingsDoc
        {
            get
            {
                lock (this.SyncRoot)
                {
                    if (this.settingsDoc == null)
                    {
                        this.Load();
                    }
                }

                return this.settingsDoc;
            }

            private set
            {
                lock (this.SyncRoot)
                {
                    this.settingsDoc = value;
                }
            } 
        }

        protected ISettingsSerializer SettingsSerializer { get; private set; }

        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Returns defaultValue when the setting is absent or cannot be deserialized, so a corrupt
        /// or mistyped entry never reaches the caller as an exception. The bad entry is left in the
        /// file until the next write of that name.
        /// </summary>
        public T ReadSetting<T>(string settingName, T defaultValue)
        {
            lock (this.SyncRoot)
            {
                var settingsValue = this.ReadSetting(settingName);

                if (settingsValue != null)
                {
                    {
                        try
                        {
                            // SettingsSerializer wraps every deserialization failure in
                            // InvalidCastException, so that catch is the one that normally fires.
                            // The InvalidOperationException catch covers other serializer
                            // implementations.
                            return this.SettingsSerializer.Deserialize<T>(settingsValue);
                        }
                        catch (InvalidCastException e)
                        {
                            // The format arguments are passed in the order type, then name, so the
                            // message labels them the other way round.
                            Log.Warn(
                                "The setting {0} (type: {1}) seems to be corrupt in the settings file. The types does not match. Could not be deserialized. The default value is returned instead. Exception {2}.", 
                                typeof(T), 
                                settingName, 
                                e);

                            return defaultValue;
                        }
                        catch (InvalidOperationException e)
                        {
                            Log.Warn(
                                "The setting {0} (type: {1}) seems to be corrupt in the settings file. Could not be deserialized. The default value is returned instead. Exception {2}.", 
                                typeof(T), 
                                settingName, 
                                e);

                            return defaultValue;
                        }                        
                    }
                }
                
                return defaultValue;
            }
        }

        /// <summary>
        /// Replaces the element of the same name under the current root element, then saves the
        /// whole file. A null value only removes the element, and a later read then yields the
        /// caller's default.
        /// </summary>
        public void WriteSetting<T>(string settingName, T settingsValue)
        {
            lock (this.SyncRoot)
            {
                // A derived class may decline to create the root element, as
                // GroupedSettingsRepository does when the group id is Guid.Empty. Hence the root
                // is fetched again and checked for null before anything is written.
                if (this.GetSettingsRootElement() == null)
                {
                    this.CreateSettingsRootElement();
                }

                XElement settingsRootElement = this.GetSettingsRootElement();

                if (settingsRootElement == null)
                {
                    Log.Error("Settings root element is null. Could not find or create it. Setting: {0}", settingName);
                    return;
                }

                // Remove if existing
                XElement settingsElement = settingsRootElement.Elements(settingName).FirstOrDefault();

                if (settingsElement != null)
                {
                    Log.Debug("Remove existing setting");
                    settingsElement.Remove();
                }

                // If not null, write the new value.
                if (settingsValue != null)
                {
                    try
                    {
                        var settingAsString = this.SettingsSerializer.Serialize(settingName, settingsValue);
                        // The serializer's output is parsed back into an element and wrapped in
                        // one named after the setting. ReadSetting later strips that wrapper again
                        // with InnerXml.
                        settingsElement = new XElement(settingName, XElement.Parse(settingAsString));
                        settingsRootElement.Add(settingsElement);
                    }
                    catch (InvalidCastException e)
                    {
                        // The exception is passed as the first format argument, so the message
                        // shows it where the setting name is expected.
                        Log.Error("Unable to serialize setting {0}", e);
                        return;
                    }
                }
                
                // Save
                this.Save();
            }
        }
        
        /// <summary>
        /// Every failure path ends in Reset, which replaces the document with an empty one of the
        /// current version and overwrites the file. A broken file's settings are therefore
        /// discarded, not kept.
        /// </summary>
        public void Load()
        {
            lock (this.SyncRoot)
            {
                if (this.settingsFileHandler.SettingsFileExists())
                {
                    try
                    {
                        Log.Info("Start reading {0}", this.settingsFileHandler.FilePath);
                        using (var textReader = this.settingsFileHandler.CreateTextReader())
                        using (var xmlReader = XmlReader.Create(textReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
                        {
                            this.SettingsDoc = XDocument.Load(xmlReader);
                            Log.Info("Completed reading {0}", this.settingsFileHandler.FilePath);
                        }

                        // Throws FormatException for a missing root or version attribute, or a
                        // non-numeric version. The catch below turns that into a Reset.
                        int settingFileVersion = ReadSettingsVersion(this.SettingsDoc);
                        // The upgraded document is saved at once so the next start reads the new
                        // version number. A file from a newer version is loaded unchanged and
                        // never rewritten here.
                        if (this.currentSettingsVersion.Value > settingFileVersion)
                        {
                            // Upgrade required if needed.
                            Log.Info("Upgrade of settings needed.");
                            this.SettingsDoc = this.settingsUpgradeService.Upgrade(
                                this.SettingsDoc,
                                this.Description,
                                settingFileVersion,
                                this.currentSettingsVersion.Value);
                            this.Save();
                        }
                        else if (this.currentSettingsVersion.Value < settingFileVersion)
                        {
                            // In this case the upgrade is probably from an "install" of another previous version of the program. In that case we simply let is go of and use the current version. But log it.
                            Log.Info("The settings in loaded settings file is higher than excpected. Probably because of an application downgrade. The settings will be loaded and settings that are compatible will be used. In other cases default values will be used. this will be logged as warnings.");
                        }
                    }
                    catch (XmlException e)
                    {
                        Log.Info(
                            "The settingsfile was either just created or corrupt, no settings loaded. New settings will be created. Exception {0}", 
                            e);
                        this.Reset();
                    }
                    catch (FormatException e)
                    {
                        Log.Warn(
                            "The settingsfile was corrupt, no root element or noversion found. New settings  will be created. Exception {0}", 
                            e);
                        this.Reset();
                    }
                    catch (System.IO.IOException e)
                    {
                        Log.Warn("Exception trying to load settings file. New settings will be created. Exception {0}", e);
                        this.Reset();
                    }
                    catch (NotSupportedException e)
                    {
                        Log.Warn("Exception trying to load settings file. New settings will be created. Exception {0}", e);
                        this.Reset();
                    }
                }
                else
                {
                    Log.Info("No previous settingsfile exists.");
                    this.Reset();
                }
            }
        }

        /// <summary>
        /// A failed write is only logged, so callers cannot tell whether the file on disk matches
        /// the document in memory.
        /// </summary>
        public void Save()
        {
            lock (this.SyncRoot)
            {
                // Only save if we can create the path.
                if (this.settingsFileHandler.CreateSettingsPathIfNotExists())
                {
                    // This nested lock is already held by the outer block. Reentrancy makes it
                    // have no further effect.
                    lock (this.SyncRoot)
                    {
                        try
                        {
                            Log.Info("Start writing {0}", this.settingsFileHandler.FilePath);

                            using (var textWriter = this.settingsFileHandler.CreateTextWriter())
                            {
                                // XDocument.Save over a TextWriter uses the writer's own encoding
                                // in the declaration, whatever the XDeclaration says.
                                this.SettingsDoc.Save(textWriter);
                                Log.Info("Completed writing {0}", this.settingsFileHandler.FilePath);
                            }
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            Log.Warn("Unable to save settings to file. Exception {0}.", e);
                        }
                        catch (System.Security.SecurityException e)
                        {
                            Log.Warn("Unable to save settings to file. Exception {0}.", e);
                        }
                        catch (System.IO.IOException e)
                        {
                            Log.Warn("Unable to save settings to file. Exception {0}.", e);
                        }
                    }
                }
                else
                {
                    Log.Warn("Failed to save settings to file, could not read/create settings path.");
                }
            }
        }

        /// <summary>
        /// Builds an empty document carrying the current version and this repository's Description,
        /// then writes it straight to disk, overwriting any existing file.
        /// </summary>
        public void Reset()
        {
            lock (this.SyncRoot)
            {
                int currentSettingsVersion = this.currentSettingsVersion.Value;
                var settingsVersion = currentSettingsVersion.ToString(CultureInfo.InvariantCulture);
                var versionAttribute = new XAttribute("version", settingsVersion);
                var descriptionAttribute = new XAttribute("description", this.Description);
                this.SettingsDoc = new XDocument(
                        new XDeclaration("1.0", "UTF-16", "yes"),
                        new XElement("settings", versionAttribute, descriptionAttribute));
                this.Save();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Searches all descendants, not only direct children, and takes the first match. A nested
        /// element with the same name as a setting can therefore be returned.
        /// </summary>
        public string ReadSetting(string settingName)
         {
            lock (this.SyncRoot)
            {
                var settingsRootElement = this.GetSettingsRootElement();
                if (settingsRootElement == null || settingsRootElement.Descendants(settingName).FirstOrDefault() == null)
                {
                    return null;
                }

                return InnerXml(settingsRootElement.Descendants(settingName).FirstOrDefault());
            }
        }

        /// <summary>
        ///     Returns the settings root element if existing.
        ///     The default implementation assumes a group setting is being handled and it returns the first group element in the document.
        ///     If you want to handle named groups, inherits <see cref="GroupedSettingsRepository"/>
        /// </summary>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        protected virtual XElement GetSettingsRootElement()
        {
            lock (this.SyncRoot)
            {
                // Without named groups, the first group element serves as the single container for
                // all settings.
                return this.SettingsDoc.Root.Elements("group").FirstOrDefault();
            }
        }

        /// <summary>
        ///     Creates the settings root element. 
        /// </summary>
        /// <remarks>      
        ///     The default implementation assumes a group setting is being handled and it creates a new group element as the root elemnent. 
        ///     If you want to handle named groups, inherits <see cref="GroupedSettingsRepository"/>              
        ///  </remarks>
        protected virtual void CreateSettingsRootElement()
        {
            lock (this.SyncRoot)
            {
                this.SettingsDoc.Root.Add(new XElement("group"));
            }
        }

        /// <summary>
        /// int.Parse throws FormatException on a non-numeric value, the same type thrown just
        /// below, so Load handles both the same way.
        /// </summary>
        private static int ReadSettingsVersion(XDocument settings)
        {
            // null: Check for malformed settings xml.
            if (settings.Root == null || settings.Root.Attribute("version") == null || settings.Root.Attribute("version").Value == null)
            {
                throw new FormatException("The settings document has not the the expected format");
            }

            // Parse string version value.
            return int.Parse(settings.Root.Attribute("version").Value, CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        /// Returns the inner Xml of an element.
        /// To simplify saving and loading the settings file, the regular xContainer.Value can not be used, since it will not keep any xml structure of setting values.
        /// </summary>
        /// <param name="element">
        /// The element to be extracted. 
        /// </param>
        /// <returns>
        /// The <see cref="string"/> with the inner xml of the element.
        /// </returns>
        protected static string InnerXml(XElement element)
        {
            // Remove the enclosing start and end tags of the element.
            string val = element.ToString(SaveOptions.DisableFormatting)                
                .Trim()
                .Replace(string.Format(CultureInfo.InvariantCulture, "<{0}>", element.Name), string.Empty);

            val = val.Trim().Replace(string.Format(CultureInfo.InvariantCulture, "</{0}>", element.Name), string.Empty);

            return val.Trim();
        }
    }
}
