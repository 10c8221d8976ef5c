/*
 * Defines the XML shape of an internet site: its id, name, two version numbers and its list of
 * serializable cameras. InternetSiteSettingService writes it from, and rebuilds it into, the
 * domain InternetSite.
 */
namespace Services.Components.InternetAccess
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    using Core.Components.Settings;

    [Serializable]
    [XmlRoot("InternetSite")]
    public class InternetSiteSerializable
    {
        [XmlElement("Id")]
        public string Id { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Version")]
        public int Version { get; set; }

        [XmlElement("LocalVersion")]
        public int LocalVersion { get; set; }

        /// <summary>
        /// GetInternetSite reads Cameras.List directly, so a stored site needs a Cameras element
        /// for it to load.
        /// </summary>
        [XmlElement("Cameras")]
        public SerializableList<InternetCameraSerializable> Cameras { get; set; }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Id: {0}, Name: {1}, Version: {2}, LocalVersion: {3}",
                this.Id,
                this.Name,
                this.Version,
                this.LocalVersion);
        }
    }
}
