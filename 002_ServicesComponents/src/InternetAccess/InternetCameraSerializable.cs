/*
 * Defines the XML shape of one internet camera. Addresses and ports are written as plain string
 * elements. Typed IPAddress and int? properties, ignored by the serializer, convert to and from
 * those strings on every get and set, so unreadable stored text comes back as null instead of
 * failing deserialization.
 */
namespace Services.Components.InternetAccess
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("InternetCamera")]
    public class InternetCameraSerializable
    {
        [XmlElement("SerialNumber")]
        public string SerialNumber { get; set; }

        [XmlElement("VideoSourceIndex")]
        public int VideoSourceIndex { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("HostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Typed view over LocalAddressString; setting null stores a null string, which the
        /// serializer leaves out.
        /// </summary>
        [XmlIgnore]
        public IPAddress LocalAddress
        {
            get { return GetIpAddressOrNull(this.LocalAddressString); }
            set { this.LocalAddressString = GetAddressStringOrNull(value); }
        }

        /// <summary>
        /// The element name differs from the property name, and XML already written with this name
        /// is only read back while it stays unchanged.
        /// </summary>
        [XmlElement("localAddressInOriginalSite")]
        public string LocalAddressString { get; set; }

        [XmlIgnore]
        public int? LocalPort
        {
            // Parsed on each read: a stored "8080" gives 8080, while null, empty or "abc" gives
            // null.
            get { return GetPortOrNull(this.LocalPortString); }
            set { this.LocalPortString = GetPortStringOrNull(value); }
        }

        [XmlElement("LocalPort")]
        public string LocalPortString { get; set; }

        [XmlIgnore]
        public IPAddress ExternalAddress
        {
            get { return GetIpAddressOrNull(this.ExternalAddressString); }
            set { this.ExternalAddressString = GetAddressStringOrNull(value); }
        }

        [XmlElement("ExternalAddress")]
        public string ExternalAddressString { get; set; }

        [XmlIgnore]
        public int? ExternalPort
        {
            get { return GetPortOrNull(this.ExternalPortString); }
            set { this.ExternalPortString = GetPortStringOrNull(value); }
        }

        [XmlElement("ExternalPort")]
        public string ExternalPortString { get; set; }

        [XmlElement("ManualAddress")]
        public string ManualAddress { get; set; }

        [XmlElement("ManualPort")]
        public int ManualPort { get; set; }

        /// <summary>
        /// Uses the typed getters, so unparseable stored addresses or ports appear as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Serial: {0}, Local address {1}:{2}, External address {3}:{4}, hostname={5}",
                this.SerialNumber,
                this.LocalAddress,
                this.LocalPort,
                this.ExternalAddress,
                this.ExternalPort,
                this.HostName);
        }

        private static string GetAddressStringOrNull(IPAddress address)
        {
            return address != null ? address.ToString() : null;
        }

        private static IPAddress GetIpAddressOrNull(string address)
        {
            IPAddress convertedAddress;
            // A null string becomes empty, which TryParse rejects, so the result is null without
            // throwing.
            return IPAddress.TryParse(address ?? string.Empty, out convertedAddress) ? convertedAddress : null;
        }

        private static string GetPortStringOrNull(int? port)
        {
            return port.HasValue ? port.ToString() : null;
        }

        private static int? GetPortOrNull(string port)
        {
            int valueAsInt;
            // Any text that is not a valid int, including null, gives null instead of an
            // exception.
            return int.TryParse(port, out valueAsInt) ? valueAsInt : (int?)null;
        }
    }
}
