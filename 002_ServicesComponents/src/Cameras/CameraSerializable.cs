/*
 * Public settable properties let XML serialisation write and read each saved field; ToString gives
 * a one-line form for logs.
 */
namespace Services.Components.Cameras
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    ///     A saved camera as it is kept in the camera list setting.
    /// </summary>
    [Serializable]
    [XmlRoot("Camera")]
    public class CameraSerializable
    {
        public CameraId Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public string SerialNumber { get; set; }

        public int VideoSourceIndex { get; set; }

        public override string ToString()
        {
            // For address "cam1", port 80 and serial "S1" this gives "cam1:80 - S1, id=" followed
            // by the id's Guid in D format.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1} - {2}, id={3}", this.Address, this.Port, this.SerialNumber, this.Id);
        }
    }
}
