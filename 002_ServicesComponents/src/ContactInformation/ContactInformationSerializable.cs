/*
 * XML-serialized contact information: a company name, free-text details and a picture path under a
 * ContactInformation root element.
 */
using System;
using System.Xml.Serialization;

namespace Services.Components.ContactInformation
{
    [Serializable(), XmlRoot("ContactInformation")]
    public class ContactInformationSerializable
    {

        [XmlElement("CompanyName")]
        public string CompanyName { get; set; }
        [XmlElement("ContactInformationDetails")]
        public string ContactInformationDetails { get; set; }
        [XmlElement("PictureFilePath")]
        public string PictureFilePath { get; set; }
        /// <summary>
        /// Computed, so it is left out of the XML; a blank or whitespace-only CompanyName means no
        /// contact information, whatever the other fields hold.
        /// </summary>
        [XmlIgnore]
        public bool HasContactInformation { get { return !string.IsNullOrWhiteSpace(CompanyName); } }
    }
}
