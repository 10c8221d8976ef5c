namespace Services.Components.MotionDetection.Vmd.Private
{
    /// <summary>
    /// Interface for the service containing simple predefined Sensitivity settings for the motion window
    /// </summary>
    internal interface IPredefinedVideoMotionSensitivities
    {
        /// <summary>
        /// Gets the predefined video motion sensitivity for Low
        /// </summary>
        VideoMotionSensitivity Low { get; }

        /// <summary>
        /// Gets the predefined video motion sensitivity for Medium
        /// </summary>
        VideoMotionSensitivity Medium { get; }

        /// <summary>
        /// Gets the predefined video motion sensitivity for High
        /// </summary>
        VideoMotionSensitivity High { get; }

        /// <summary>
        /// Gets the predefined video motion sensitivity for very high
        /// </summary>
        VideoMotionSensitivity VeryHigh { get; }
    }
}
