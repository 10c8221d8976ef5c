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

        public static class Image
        {
            public const string Resolution = "Properties.Image.Resolution";
            public const string NbrOfViews = "Properties.Image.NbrOfViews";
            public const string Dewarp = "Properties.Image.Dewarp";
            public const string Rotation = "Properties.Image.Rotation";

            public static Group I(int index)
            {
                return new Group("Properties.Image.I" + index.ToString(CultureInfo.InvariantCulture));
            }

            public class Group
            {
                internal Group(string name)
                {
                    this.Resolution = name + ".Resolution";
                }

                public string Resolution { get; private set; }
            }
        }

        public static class EmbeddedDevelopment
        {
            public const string Version = "Properties.EmbeddedDevelopment.Version";
        }

        /// <summary>An instance, since a member cannot share its class's name.</summary>
        public static readonly LightControlGroup LightControl = new LightControlGroup();

        public class LightControlGroup
        {
            internal LightControlGroup()
            {
            }

            public string LightControl
            {
                get { return "Properties.LightControl.LightControl"; }
            }
        }

        /// <summary>An instance, since a member cannot share its class's name.</summary>
        public static readonly TamperingGroup Tampering = new TamperingGroup();

        public class TamperingGroup
        {
            internal TamperingGroup()
            {
            }

            public string Tampering
            {
                get { return "Properties.Tampering.Tampering"; }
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
        public const string NbrOfSources = "ImageSource.NbrOfSources";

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
                this.Sensor = new SensorGroup(name + ".Sensor");
            }

            public SensorGroup Sensor { get; private set; }

            public string CaptureFrequency { get; private set; }

            public string CameraTiltOrientation { get; private set; }
        }
    }

    /// <summary>
    ///     The aspect ratio of an image sensor.
    /// </summary>
    public class SensorGroup
    {
        internal SensorGroup(string name)
        {
            this.AspectRatio = name + ".AspectRatio";
        }

        public string AspectRatio { get; private set; }
    }

    /// <summary>
    ///     Image settings and overlays, one group per view.
    /// </summary>
    public static class Image
    {
        public const string OwnDateFormat = "Image.OwnDateFormat";
        public const string OwnDateFormatEnabled = "Image.OwnDateFormatEnabled";
        public const string TimeFormat = "Image.TimeFormat";

        public static Group I(int index)
        {
            return new Group("Image.I" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.Appearance = new AppearanceGroup(name + ".Appearance");
                this.Text = new TextGroup(name + ".Text");
            }

            public AppearanceGroup Appearance { get; private set; }

            public TextGroup Text { get; private set; }
        }

        public class AppearanceGroup
        {
            internal AppearanceGroup(string name)
            {
                this.Resolution = name + ".Resolution";
            }

            public string Resolution { get; private set; }
        }

        public class TextGroup
        {
            internal TextGroup(string name)
            {
                this.ClockEnabled = name + ".ClockEnabled";
                this.DateEnabled = name + ".DateEnabled";
                this.TextEnabled = name + ".TextEnabled";
                this.String = name + ".String";
                this.BGColor = name + ".BGColor";
            }

            public string ClockEnabled { get; private set; }

            public string DateEnabled { get; private set; }

            public string TextEnabled { get; private set; }

            public string String { get; private set; }

            public string BGColor { get; private set; }
        }
    }

    /// <summary>
    ///     Stream profiles.
    /// </summary>
    public static class StreamProfile
    {
        public const string MaxGroups = "StreamProfile.MaxGroups";
    }

    /// <summary>
    ///     The passive infrared sensor.
    /// </summary>
    public static class PIRSensor
    {
        public const string Sensitivity = "PIRSensor.Sensitivity";
    }

    /// <summary>
    ///     Pan, tilt and zoom limits, one group per limit index.
    /// </summary>
    public static class PTZ
    {
        public static class Limit
        {
            public static Group L(int index)
            {
                return new Group("PTZ.Limit.L" + index.ToString(CultureInfo.InvariantCulture));
            }

            public class Group
            {
                internal Group(string name)
                {
                    this.MinPan = name + ".MinPan";
                    this.MaxPan = name + ".MaxPan";
                    this.MinTilt = name + ".MinTilt";
                    this.MaxTilt = name + ".MaxTilt";
                }

                public string MinPan { get; private set; }

                public string MaxPan { get; private set; }

                public string MinTilt { get; private set; }

                public string MaxTilt { get; private set; }
            }
        }
    }

    /// <summary>
    ///     The built-in light, one group per light.
    /// </summary>
    public static class LightControl
    {
        public static Group L(int index)
        {
            return new Group("LightControl.L" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.Activated = name + ".Activated";
                this.Intensity = name + ".Intensity";
            }

            public string Activated { get; private set; }

            public string Intensity { get; private set; }
        }
    }

    /// <summary>
    ///     Motion detection windows, one group per window.
    /// </summary>
    public static class Motion
    {
        public static Group M(int index)
        {
            return new Group("Motion.M" + index.ToString(CultureInfo.InvariantCulture));
        }

        public class Group
        {
            internal Group(string name)
            {
                this.Name = name + ".Name";
                this.ImageSource = name + ".ImageSource";
                this.WindowType = name + ".WindowType";
                this.Left = name + ".Left";
                this.Right = name + ".Right";
                this.Top = name + ".Top";
                this.Bottom = name + ".Bottom";
                this.Sensitivity = name + ".Sensitivity";
                this.History = name + ".History";
                this.ObjectSize = name + ".ObjectSize";
            }

            public string Name { get; private set; }

            public string ImageSource { get; private set; }

            public string WindowType { get; private set; }

            public string Left { get; private set; }

            public string Right { get; private set; }

            public string Top { get; private set; }

            public string Bottom { get; private set; }

            public string Sensitivity { get; private set; }

            public string History { get; private set; }

            public string ObjectSize { get; private set; }
        }
    }
}
