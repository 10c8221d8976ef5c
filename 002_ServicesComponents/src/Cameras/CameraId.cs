namespace Services.Components.Cameras
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    ///     The identity of a camera in the camera lists; two ids are equal when their Guids are.
    /// </summary>
    [Serializable]
    public struct CameraId : IEquatable<CameraId>
    {
        public CameraId(Guid value)
            : this()
        {
            this.Value = value;
        }

        /// <summary>
        ///     Gets or sets the Guid; settable for XML serialisation only.
        /// </summary>
        [XmlText]
        public Guid Value { get; set; }

        /// <summary>
        ///     Creates a new unique id.
        /// </summary>
        public static CameraId NewId()
        {
            return new CameraId(Guid.NewGuid());
        }

        public static bool operator ==(CameraId left, CameraId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CameraId left, CameraId right)
        {
            return !left.Equals(right);
        }

        public bool Equals(CameraId other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is CameraId && this.Equals((CameraId)obj);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value.ToString("D", CultureInfo.InvariantCulture);
        }
    }
}
