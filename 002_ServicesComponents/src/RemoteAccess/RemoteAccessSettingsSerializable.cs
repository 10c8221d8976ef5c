/*
 * XML settings under a Settings root that hold the version remote access was last upgraded for,
 * serialized as a string element.
 */
namespace Services.Components.RemoteAccess
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("Settings")]
    public class RemoteAccessSettingsSerializable
    {
        [XmlIgnore]
        public Version LatestAccVersionRemoteAccessUpgraded { get; set; }

        [XmlElement("LatestAccVersionRemoteAccessUpgraded")]
        public string SerializedLatestAcapUpgradeVersion
        {
            // Returns null if no version has been set, so the element is omitted.
            get => this.LatestAccVersionRemoteAccessUpgraded?.ToString();
            // The string is parsed with new Version, which throws on a malformed value.
            set => this.LatestAccVersionRemoteAccessUpgraded = new Version(value);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "LatestAccVersionRemoteAccessUpgraded: {0}", this.LatestAccVersionRemoteAccessUpgraded?.ToString(2));
        }
    }
}
