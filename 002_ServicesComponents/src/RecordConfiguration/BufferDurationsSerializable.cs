namespace Services.Components.RecordConfiguration
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Class that only contains seconds of PreBuffer and PostBuffer but will be used to serialize and deserialize XML.
    /// </summary>
    [Serializable]
    [XmlRoot("BufferDurations")]
    public class BufferDurationsSerializable
    {
        /// <summary>
        /// Gets or sets the pre buffer.
        /// </summary>
        /// <value>
        /// The pre buffer duration in seconds.
        /// </value>
        [XmlElement("PreBuffer")]
        public int PreBuffer { get; set; }

        /// <summary>
        /// Gets or sets the post buffer.
        /// </summary>
        /// <value>
        /// The post buffer duration in seconds.
        /// </value>
        [XmlElement("PostBuffer")]
        public int PostBuffer { get; set; }
    }
}
