/*
 * Streaming settings that XmlSerializer reads and writes under a MediaStreamingConfiguration root
 * element. The two timeouts are XmlIgnore'd as TimeSpan values and serialized only through their
 * string twins; each TimeSpan set writes the string, and each get parses it back with the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Telvonex.Core;

namespace Services.Components.MediaStreaming
{
    [Serializable]
    [XmlRoot("MediaStreamingConfiguration")]
    public class MediaStreamingConfiguration
    {
        /// <summary>
        /// XmlSerializer runs this constructor before filling elements, so an element missing from
        /// the XML keeps its default here, e.g. ConnectTimeout stays 00:00:15.
        /// </summary>
        public MediaStreamingConfiguration()
        {
            ConnectTimeout = TimeSpan.FromSeconds(15);
            KeepConnectionTimeout = TimeSpan.FromSeconds(35);
            MaxNumberBufferedFrames = 200;
            MaxRtpSequenceNumberGap = 2500;
        }

        [XmlIgnore]
        public TimeSpan ConnectTimeout
        {
            get { return TimeSpan.Parse(ConnectTimeoutString, CultureInfo.InvariantCulture); }
            // TimeSpan.ToString() uses the constant format, such as 00:00:15, which the getter's
            // Parse reads back.
            set { ConnectTimeoutString = value.ToString(); }
        }

        [XmlElement("ConnectTimeout")]
        public string ConnectTimeoutString { get; set; }

        [XmlIgnore]
        public TimeSpan KeepConnectionTimeout
        {
            get { return TimeSpan.Parse(KeepConnectionTimeoutString, CultureInfo.InvariantCulture); }
            set { KeepConnectionTimeoutString = value.ToString(); }
        }

        [XmlElement("KeepConnectionTimeout")]
        public string KeepConnectionTimeoutString { get; set; }

        [XmlElement("MaxNumberBufferedFrames")]
        public int MaxNumberBufferedFrames { get; set; }

        [XmlElement("MaxRtpSequenceNumberGap")]
        public int MaxRtpSequenceNumberGap { get; set; }
    }
}
