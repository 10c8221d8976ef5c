/*
 * Element, attribute and value names shared by XmlBuilder and XmlParser, so the documents they
 * write and read agree.
 */
namespace Services.Components.MotionDetection.Vmd2.Private
{
    internal class XmlConstants
    {
        internal static readonly string NamedObject = "namedObject";
        internal static readonly string NamedObjects = "namedObjects";
        /// <summary>
        /// Used twice: as the name of the include namedObject, and as the value of the Include
        /// parameter that points the rule at that namedObject.
        /// </summary>
        internal static readonly string DetectionArea = "Detection Area";
        internal static readonly string ExcludeArea = "Exclude Area";
        internal static readonly string Point = "point";
        internal static readonly string Name = "name";
        internal static readonly string Value = "value";
        internal static readonly string Include = "Include";
        internal static readonly string Exclude = "Exclude";
        internal static readonly string Polygon = "polygon";
        internal static readonly string Parameter = "parameter";
        internal static readonly string Data = "data";
        internal static readonly string KnownTypeName = "knownTypeName";
        internal static readonly string GeometryPolygon = "geometry.polygon";
        internal static readonly string Rule = "rule";
        /// <summary>
        /// Name attribute of the only rule that XmlBuilder adds area parameters to.
        /// </summary>
        internal static readonly string Detection0 = "detection_0";
        internal static readonly string X = "x";
        internal static readonly string Y = "y";
    }
}
