namespace Services.Components.MotionDetection.Vmd2.Private
{
    using System.Xml.Linq;

    /// <summary>
    /// Interface for the service updating a template vmd2 configuration with values from a camera.
    /// </summary>
    internal interface IXmlBuilder
    {
        /// <summary>
        /// Updates the configuration template.
        /// </summary>
        /// <param name="template">The configuration to update.</param>
        /// <param name="newConfiguration">The needed updates.</param>
        /// <returns>The updated parameters</returns>
        XDocument UpdateConfiguration(XDocument template, Vmd2Configuration newConfiguration);
    }
}
