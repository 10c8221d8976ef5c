/*
 * Builds an SsdpDevice from a device description XML document. Elements anywhere in the document
 * whose local name is one of eight known names are collected. Each device field then takes the
 * text of the first matching element, and a missing element gives an empty string. Malformed XML
 * is rethrown as SsdpException naming the source URI, with the parse error kept as its inner
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Core.Components.SsdpDiscovery.Private;

namespace Core.Components.SsdpDiscovery.Private {
    internal class DeviceXmlParser : IDeviceXmlParser {
        private const string FriendlyName = "friendlyName";
        private const string Manufacturer = "manufacturer";
        private const string PresentationUrl = "presentationURL";
        private const string DeviceType = "deviceType";
        private const string ModelName = "modelName";
        private const string UrlBase = "URLBase";
        private const string Name = "UDN";
        private const string SerialNumber = "serialNumber";

        /// <summary>
        /// Filtering on this list uses exact, case-sensitive comparison. An element named
        /// "FriendlyName" is dropped here before the case-insensitive lookup in GetElementValue
        /// ever sees it.
        /// </summary>
        private static readonly IEnumerable<string> Names = new[] {
            FriendlyName,
            Manufacturer,
            PresentationUrl,
            DeviceType,
            ModelName,
            UrlBase,
            Name,
            SerialNumber
        };

        public SsdpDevice GetDevice(string deviceDescriptionXml, Uri sourceUri) {
            try {
                var document = XDocument.Parse(deviceDescriptionXml);
                var elements = GetElements(document, Names);

                return new SsdpDevice(
                    GetElementValue(elements, FriendlyName),
                    GetElementValue(elements, Manufacturer),
                    GetElementValue(elements, PresentationUrl),
                    GetElementValue(elements, DeviceType),
                    sourceUri,
                    GetElementValue(elements, ModelName),
                    GetElementValue(elements, Name),
                    GetElementValue(elements, UrlBase),
                    GetElementValue(elements, SerialNumber));
            } catch (XmlException exception) {
                throw new SsdpException(
                    string.Format(CultureInfo.InvariantCulture, "Error when parsing XML document from {0}.",
                        sourceUri), exception);
            }
        }

        private static string GetElementValue(IEnumerable<XElement> elements, string name) {
            // When several elements match, such as in nested device entries, the first in document
            // order is used.
            var matchingElement = elements.FirstOrDefault(element => string.Compare(element.Name.LocalName, name, StringComparison.OrdinalIgnoreCase) == 0);

            // An element built without content has an empty Value, so absent fields come out as ""
            // rather than null.
            return (matchingElement ?? new XElement(name)).Value;
        }

        private static IEnumerable<XElement> GetElements(XDocument document, IEnumerable<string> elementNames) {
            // The query is lazy, so each GetElementValue call scans the document again: nine scans
            // for one device.
            return document == null
                ? new XElement[0]
                : document.Descendants().Where(n => n.NodeType == XmlNodeType.Element && elementNames.Contains(n.Name.LocalName));
        }
    }
}
