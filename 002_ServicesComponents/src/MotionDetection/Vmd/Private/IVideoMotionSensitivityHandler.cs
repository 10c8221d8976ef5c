namespace Services.Components.MotionDetection.Vmd.Private
{
    /// <summary>
    /// Interface for the service converting between motion detection window sensitivity definition.
    /// </summary>
    internal interface IVideoMotionSensitivityHandler
    {
        /// <summary>
        /// Gets the motion window sensitivity in device interpretable format.
        /// </summary>
        /// <param name="sensitivity">The simple sensitivity representation.</param>
        /// <param name="window">The motion window</param>
        /// <returns>The video motion sensitivity for wanted settings</returns>
        VideoMotionSensitivity GetVideoMotionSensitivity(MotionDetectionSensitivity sensitivity, MotionDetectionWindow window);

        /// <summary>
        /// Gets the simple sensitivity representation from the more detailed representation.
        /// </summary>
        /// <param name="window">The motion window.</param>
        /// <returns>The motion detection sensitivity for the window</returns>
        MotionDetectionSensitivity GetMotionDetectionSensitivity(MotionDetectionWindow window);
    }
}
