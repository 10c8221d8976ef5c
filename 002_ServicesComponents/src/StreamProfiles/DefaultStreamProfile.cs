/*
 * Holds one stream profile template as read from or written to XML, with resolution and encoding
 * kept as plain strings rather than typed values.
 */
using System;
using System.Xml.Serialization;

namespace Services.Components.StreamProfiles
{
    [Serializable]
    [XmlRoot("StreamProfile")]
    public class DefaultStreamProfile
    {
        [XmlElement("NamePrefix")]
        public String NamePrefix { get; set; }

        [XmlElement("Id")]
        public String Id { get; set; }

        [XmlElement("Description")]
        public String Description { get; set; }

        /// <summary>
        /// An absent FrameRate element leaves the default of 0.
        /// </summary>
        [XmlElement("FrameRate")]
        public int FrameRate { get; set; }

        [XmlElement("VideoResolution")]
        public String VideoResolution { get; set; }

        [XmlElement("VideoEncoding")]
        public String VideoEncoding { get; set; }
    }
}
