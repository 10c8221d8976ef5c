namespace Services.Components.MotionDetection.Vmd2
{
    using System;

    using Core.Components.Settings;

    /// <summary>
    ///     The lowest application platform version the VMD2 application runs on.
    /// </summary>
    internal class MinAcapVmd2Setting : ApplicationReadOnlySetting<string>, IMinAcapVmd2Setting
    {
        public MinAcapVmd2Setting()
            : base("1.11")
        {
        }

        public Version MinVersion
        {
            get { return Version.Parse(this.Value); }
        }
    }
}
