namespace Services.Components.MotionDetection.Vmd
{
    /// <summary>
    /// Motion detection sensitivity
    /// </summary>
    /// <remarks>Custom sensitivity is used when the motion window is out-of-bounds to the predefined sensitivity settings.</remarks>
    public enum MotionDetectionSensitivity
    {
        /// <summary>
        /// Low sensitivity.
        /// </summary>
        Low,

        /// <summary>
        /// Medium sensitivity.
        /// </summary>
        Medium,

        /// <summary>
        /// High sensitivity.
        /// </summary>
        High,

        /// <summary>
        /// Very high sensitivity.
        /// </summary>
        VeryHigh,

        /// <summary>
        /// Custom sensitivity.
        /// </summary>
        Custom
    }
}
