namespace Core.Components.SsdpDiscovery.Private
{
    using System;

    /// <summary>
    ///     Reads a UPnP device description document.
    /// </summary>
    internal interface IDeviceXmlParser
    {
        /// <summary>Gives the device of the document; malformed XML throws <see cref="SsdpException" />.</summary>
        SsdpDevice GetDevice(string deviceDescriptionXml, Uri sourceUri);
    }
}
