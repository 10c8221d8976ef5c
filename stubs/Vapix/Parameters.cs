// Stand-in for the camera API's parameter-name tree (Telvonex.Vapix.Parameters): each name is the
// key the parameter client and the simulated cameras use.
namespace Telvonex.Vapix.Parameters
{
    using global::System.Globalization;

    /// <summary>
    ///     Read-only facts about the camera.
    /// </summary>
    public static class Properties
    {
        public static class System
        {
            public const string SerialNumber = "Properties.System.SerialNumber";
            public const string Architecture = "Properties.System.Architecture";
        }

        public static class EmbeddedDevelopment
        {
            public const string Version = "Properties.EmbeddedDevelopment.Version";
        }

        public static class Firmware
        {
            public const string Version = "Properties.Firmware.Version";
        }

        /// <summary>An instance, since a member cannot share its class's name.</summary>
        public static readonly AudioGroup Audio = new AudioGroup();

        public class AudioGroup
        {
            internal AudioGroup()
            {
            }

            public string Audio
            {
                get { return "Properties.Audio.Audio"; }
            }

            public string Format
            {
                get { return "Properties.Audio.Format"; }
            }
        }
    }

    /// <summary>
    ///     The maker's names of the product.
    /// </summary>
    public static class Brand
    {
        public const string ProdShortName = "Brand.ProdShortName";
    }

    /// <summary>
    ///     Time and NTP.
    /// </summary>
    public static class Time
    {
        public const string SyncSource = "Time.SyncSource";
        public const string POSIXTimeZone = "Time.POSIXTimeZone";
        public const string ObtainFromDHCP = "Time.ObtainFromDHCP";

        public static class NTP
        {
            public const string Server = "Time.NTP.Server";
            public const string VolatileServer = "Time.NTP.VolatileServer";
        }

        public static class DST
        {
            public const string Enabled = "Time.DST.Enabled";
        }
    }

    /// <summary>
    ///     Set-once flags of the camera's first setup.
    /// </summary>
    public static class System
    {
        public const string CaptureFrequencySet = "System.CaptureFrequencySet";
        public const string CaptureModeSet = "System.CaptureModeSet";
        public const string RootPwdSet = "System.RootPwdSet";
        public const string CameraOrientationSet = "System.CameraOrientationSet";
        public const string AlternateBoaPort = "System.AlternateBoaPort";
    }

    /// <summary>
    ///     Audio channels, one group per index.
    /// </summary>
    public static class Audio
    {
        public static Group A(int index)
        {
            return new Group("Audio.A" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.Enabled = name + ".Enabled";
                this.Source = name + ".Source";
            }

            public string Enabled { get; private set; }

            public string Source { get; private set; }
        }
    }

    /// <summary>
    ///     Audio inputs, one group per index.
    /// </summary>
    public static class AudioSource
    {
        public const string NbrOfSources = "AudioSource.NbrOfSources";

        public static Group A(int index)
        {
            return new Group("AudioSource.A" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.AudioEncoding = name + ".AudioEncoding";
                this.AudioSupport = name + ".AudioSupport";
            }

            public string AudioEncoding { get; private set; }

            public string AudioSupport { get; private set; }
        }
    }

    /// <summary>
    ///     Image sensors, one group per index.
    /// </summary>
    public static class ImageSource
    {
        public static Group I(int index)
        {
            return new Group("ImageSource.I" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.CaptureFrequency = name + ".CaptureFrequency";
                this.CameraTiltOrientation = name + ".CameraTiltOrientation";
            }

            public string CaptureFrequency { get; private set; }

            public string CameraTiltOrientation { get; private set; }
        }
    }
}
