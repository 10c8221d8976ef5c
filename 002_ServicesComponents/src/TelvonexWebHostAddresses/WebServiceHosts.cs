using System;
using System.Xml.Serialization;
using Core.Components.Settings;

namespace Services.Components.TelvonexWebHostAddresses
{
    /// <summary>
    /// XML shape of the web service host settings; element names are fixed by the attributes, so
    /// renaming properties does not change the stored file.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "WebServiceHosts")]
    public class WebServiceHosts
    {
        /// <summary>
        /// A list of hosts, each of which must be an absolute URI string for
        /// TelvonexWebServiceHostsService to parse it.
        /// </summary>
        [XmlElement(ElementName = "TelvonexWebServiceHosts")]
        public SerializableList<string> TelvonexWebServiceHosts { get; set; }

        [XmlElement(ElementName = "TelvonexSoapWebServiceHost")]
        public string TelvonexSoapWebServiceHost { get; set; }
    }
}
