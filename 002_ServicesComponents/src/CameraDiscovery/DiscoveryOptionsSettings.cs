/*
 * XML-serializable settings object that holds a single discovery filter string under the
 * DiscoveryOptionsSettings root element.
 */
using System;
using Core.Components.Settings;
using System.Xml.Serialization;

namespace Services.Components.CameraDiscovery
{
    [Serializable]
    [XmlRoot(ElementName = "DiscoveryOptionsSettings")]
    public class DiscoveryOptionsSettings
    {
        public DiscoveryOptionsSettings()
        {
            // A new instance starts with an empty filter rather than null.
            Filter = String.Empty;
        }

        [XmlElement(ElementName = "Filter")]
        public string Filter { get; set; }
    }
}
