namespace Tests.Services
{
    using System.Collections.Generic;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    /// <summary>
    ///     Simulated cameras with the parameter tree of a single-sensor 16:9 camera with an SD card,
    ///     as it comes from the factory.
    /// </summary>
    internal static class TestCameras
    {
        /// <summary>
        /// Each test passes its own port and serial number, so cameras from different tests sit
        /// side by side. The default password matches the "pass" that the time tests send with the
        /// root user.
        /// </summary>
        public static SimulatedCamera AddFactoryCamera(int port, string serialNumber, string password = "pass")
        {
            var camera = SimulatedCameras.Add("127.0.0.1", port, serialNumber, "P3265", password);
            camera.SetParameters(new Dictionary<string, string>
            {
                { "Brand.ProdShortName", "P3265" },
                { "Properties.Firmware.Version", "9.80.1" },
                { "Properties.Image.Resolution", "1920x1080,1280x720,800x450,640x360,320x180" },
                { "Properties.Image.NbrOfViews", "1" },
                { "Properties.Image.Rotation", "0,180" },
                { "Properties.Audio.Audio", "yes" },
                { "Properties.Audio.Format", "g711,aac" },
                { "Properties.EmbeddedDevelopment.Version", "2.0" },
                { "ImageSource.NbrOfSources", "1" },
                { "ImageSource.I0.Sensor.AspectRatio", "16:9" },
                { "ImageSource.I0.CaptureFrequency", "50Hz" },
                { "ImageSource.I0.CameraTiltOrientation", "0" },
                { "Image.I0.Appearance.Resolution", "1920x1080" },
                { "Image.I0.Text.ClockEnabled", "no" },
                { "Image.I0.Text.DateEnabled", "no" },
                { "Image.I0.Text.TextEnabled", "no" },
                { "Image.I0.Text.String", string.Empty },
                { "Image.OwnDateFormat", "%Y-%m-%d" },
                { "Image.OwnDateFormatEnabled", "no" },
                { "Image.TimeFormat", "24" },
                { "Audio.A0.Enabled", "no" },
                { "Audio.A0.Source", "0" },
                { "AudioSource.NbrOfSources", "1" },
                { "AudioSource.A0.AudioEncoding", "g711" },
                { "AudioSource.A0.AudioSupport", "no" },
                { "StreamProfile.MaxGroups", "26" },
                { "System.CaptureFrequencySet", "no" },
                { "System.CaptureModeSet", "yes" },
                { "System.RootPwdSet", "yes" },
                { "System.CameraOrientationSet", "no" },
                { "Time.SyncSource", "NTP" },
                { "Time.POSIXTimeZone", "CET-1CEST,M3.5.0,M10.5.0/3" },
                { "Time.ObtainFromDHCP", "yes" },
                { "Time.NTP.Server", "0.0.0.0" },
                { "Time.NTP.VolatileServer", string.Empty },
                { "Time.DST.Enabled", "yes" },
                { "Network.Resolver.NameServer1", "127.0.0.53" },
                { "Network.Resolver.NameServer2", string.Empty },
                { "Network.Resolver.ObtainFromDHCP", "yes" },
                { "Network.DNSServer1", string.Empty },
                { "Network.DNSServer2", string.Empty }
            });
            // The card goes in after the parameters are set. The camera is returned so callers can
            // change its clock or parameters further, as the time tests do.
            camera.InsertSdCard(DiskFileSystem.Ext4, true);
            return camera;
        }
    }
}
