namespace Services.Components.MotionDetection.Vmd2
{
    using System;

    using Core.Components.Settings;

    /// <summary>
    /// Interface for the setting holding minimum VMD Acap version.
    /// </summary>
    public interface IMinAcapVmd2Setting : IReadSetting<string>
    {
        /// <summary>
        /// Gets the minimum Vmd2 version.
        /// </summary>
        Version MinVersion { get; }
    }
}
