/*
 * Reads the include and exclude polygons out of a motion detection configuration document into a
 * Vmd2Configuration. An area's points are every point element beneath the namedObjects whose name
 * matches the area name, so a missing area gives an empty list.
 */
using Telvonex.Core.Contracts;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Services.Components.MotionDetection.Vmd2.Private
{
    internal class XmlParser : IXmlParser
    {
        public Vmd2Configuration ParseConfiguration(XDocument configurationXml)
        {
            Parameter.RequiresNotNull(configurationXml);

            return new Vmd2Configuration(GetPointsForArea(configurationXml, XmlConstants.DetectionArea), GetPointsForArea(configurationXml, XmlConstants.ExcludeArea));
        }

        private static IEnumerable<PointF> GetPointsForArea(XDocument configurationXml, string areaName)
        {
            var points = configurationXml
                .Descendants(XmlConstants.NamedObject)
                .Where(a => a.Attributes(XmlConstants.Name).Any(n => n.Value == areaName))
                .Descendants(XmlConstants.Point)
                .Select(ParsePoint);

            // ToList forces parsing now, so a bad point throws an XmlException from
            // ParseConfiguration and not during later enumeration.
            return points.ToList();
        }

        private static PointF ParsePoint(XElement point)
        {
            return new PointF(ParseFloat(point.Attribute(XmlConstants.X)), ParseFloat(point.Attribute(XmlConstants.Y)));
        }

        private static float ParseFloat(XAttribute attribute)
        {
            float result;

            // A missing attribute, or text that invariant parsing rejects, throws;
            // NumberStyles.Any also accepts forms such as a leading sign or an exponent.
            if (attribute != null && float.TryParse(attribute.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            throw new XmlException("Error while parsing point float");
        }
    }
}
