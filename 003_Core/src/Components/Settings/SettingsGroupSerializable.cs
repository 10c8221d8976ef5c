namespace Core.Components.Settings
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    ///     Setting group, used to identify group of settings
    /// </summary>
    [Serializable]
    [XmlRoot("SettingsGroup")]
    public class SettingsGroupSerializable : ISettingsGroup
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsGroupSerializable" /> class. 
        ///		Should only be used for serialization purposes
        /// </summary>
        public SettingsGroupSerializable()
        {
            // Guid.Empty as an id means no group. GroupedSettingsRepository refuses to create a
            // group for it.
            this.Id = Guid.Empty;
            this.Name = string.Empty;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [XmlElement("Id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [XmlElement("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the InternetId
        /// </summary>
        [XmlElement("InternetId")]
        public string InternetId { get; set; }

        /// <summary>
        /// Gets or sets the InternetVersion
        /// </summary>
        [XmlIgnore]
        public int? InternetVersion
        {
            get
            {
                int version;
                // A missing or non-numeric InternetVersion element yields null, not an exception.
                // Only InternetVersionString is serialized.
                if (int.TryParse(this.InternetVersionString, out version))
                {
                    return version;
                }

                return null;
            }

            set
            {
                // Written with the invariant culture so the text parses back the same way on any
                // system.
                this.InternetVersionString = value == null
                                                 ? null
                                                 : value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets or sets the InternetVersionString
        /// </summary>
        [XmlElement("InternetVersion")]
        public string InternetVersionString { get; set; }
        #endregion
    }
}
