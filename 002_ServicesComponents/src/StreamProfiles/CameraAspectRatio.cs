/*
 * Pairs a camera id with an aspect ratio for XML serialization; the id is stored as the string
 * element IdString, and Id is rebuilt from it on each read.
 */
using System;
using System.Xml.Serialization;
using Services.Components.Cameras;

namespace Services.Components.StreamProfiles
{
    [Serializable]
    [XmlRoot("CameraAspectRatio")]
    public class CameraAspectRatio
    {
        public CameraAspectRatio() { }
        public CameraAspectRatio(CameraId id, AspectRatio aspectRatio)
        {
            Id = id;
            AspectRatio = aspectRatio;
        }

        [XmlIgnore]
        public CameraId Id
        {
            // Parses IdString as a Guid on every read, so a missing or malformed Id element makes
            // this getter throw.
            get { return new CameraId(new Guid(IdString)); }
            set { IdString = value.ToString(); }
        }

        [XmlElement("Id")]
        public string IdString { get; set; }

        [XmlElement("AspectRatio")]
        public AspectRatio AspectRatio { get; set; }
    }
}
