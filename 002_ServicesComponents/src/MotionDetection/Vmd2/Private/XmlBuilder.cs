/*
 * Builds a motion detection configuration document from a template and a Vmd2Configuration.
 * UpdateConfiguration copies the template and clears every namedObject and every parameter under
 * any rule. Then, for each non-empty area, it adds a polygon namedObject and a parameter on the
 * detection_0 rule that names that area. Names come from XmlConstants, which XmlParser also reads,
 * so a built document parses back to the same points.
 */
using Telvonex.Core.Contracts;
using Telvonex.Vapix;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Services.Components.MotionDetection.Vmd2.Private
{
    internal class XmlBuilder : IXmlBuilder
    {
        public XDocument UpdateConfiguration(XDocument template, Vmd2Configuration newConfiguration)
        {
            Parameter.RequiresNotNull(template);
            Parameter.RequiresNotNull(newConfiguration);

            // The XDocument copy constructor makes a deep copy, so the caller's template is never
            // modified and can be reused.
            var configuration = new XDocument(template);

            // Clearing first means no area from the template survives; an area that is empty in
            // the new configuration is simply absent.
            configuration.Descendants(XmlConstants.NamedObject).Remove();
            configuration
                .Descendants(XmlConstants.Rule)
                .Descendants(XmlConstants.Parameter)
                .Remove();

            // An empty point list adds nothing, so an empty configuration never needs namedObjects
            // or the detection_0 rule and cannot throw.
            if (newConfiguration.IncludeArea.Any())
            {
                AddPolygonArea(configuration, XmlConstants.DetectionArea, newConfiguration.IncludeArea);
                // Example: three include points give a namedObject named "Detection Area" holding
                // a geometry.polygon with three point elements, plus a parameter with name
                // "Include" and value "Detection Area" on the rule.
                AddDetectionRule(configuration, XmlConstants.Include, XmlConstants.DetectionArea);
            }

            if (newConfiguration.ExcludeArea.Any())
            {
                AddPolygonArea(configuration, XmlConstants.ExcludeArea, newConfiguration.ExcludeArea);
                AddDetectionRule(configuration, XmlConstants.Exclude, XmlConstants.ExcludeArea);
            }

            return configuration;
        }

        private static void AddPolygonArea(XDocument configuration, string areaName, IEnumerable<PointF> points)
        {
            // Only the first namedObjects element receives the area.
            var namedObjects = configuration.Descendants(XmlConstants.NamedObjects).FirstOrDefault();

            if (namedObjects == null)
            {
                throw new VapixProtocolException("Unable to find the named objects node", null);
            }

            namedObjects.Add(CreateArea(areaName, points));
        }

        private static void AddDetectionRule(XDocument configuration, string name, string value)
        {
            var rule = configuration
                .Descendants(XmlConstants.Rule)
                .FirstOrDefault(a => a.Attributes(XmlConstants.Name).Any(n => n.Value == XmlConstants.Detection0));

            if (rule == null)
            {
                throw new VapixProtocolException("Unable to find the rule node", null);
            }

            rule.Add(CreateParameter(name, value));
        }

        private static XElement CreateParameter(string name, string value)
        {
            return
                new XElement(
                    XmlConstants.Parameter,
                    new XAttribute(XmlConstants.Name, name),
                    new XAttribute(XmlConstants.Value, value));
        }

        private static XElement CreateArea(string areaName, IEnumerable<PointF> points)
        {
            return
                new XElement(
                    XmlConstants.NamedObject,
                    new XAttribute(XmlConstants.Name, areaName),
                    new XElement(
                        XmlConstants.Data,
                        new XAttribute(XmlConstants.KnownTypeName, XmlConstants.GeometryPolygon),
                        new XElement(
                            XmlConstants.Polygon,
                            CreatePolygonElementsFromPoints(points))));
        }

        private static IEnumerable<XElement> CreatePolygonElementsFromPoints(IEnumerable<PointF> points)
        {
            return points.Select(point => new XElement(XmlConstants.Point,
                    new XAttribute(XmlConstants.X, point.X.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute(XmlConstants.Y, point.Y.ToString(CultureInfo.InvariantCulture))));
        }
    }
}
