namespace Services.Components.MotionDetection.Vmd2.Private
{
    using System.Xml.Linq;

    /// <summary>
    /// Interface for the service parsing a Vmd2 configuration from a xml.
    /// </summary>
    internal interface IXmlParser
    {
        /// <summary>
        /// Parses a Vmd2 from xml.
        /// </summary>
        /// <param name="configurationXml">The configuration received from the device.</param>
        /// <returns>The configuration.</returns>
        Vmd2Configuration ParseConfiguration(XDocument configurationXml);
    }
}
