namespace Services.Components.MotionDetection.Vmd
{
    using System.Drawing;

    using Services.Components.Cameras;

    /// <summary>
    /// The model that is used during the configuration of video motion detection settings
    /// </summary>
    public class MotionDetectionSettings
    {
        /// <summary>
        /// The windows are stored as given; nothing checks that the exclude window lies inside the
        /// include window.
        /// </summary>
        public MotionDetectionSettings(
            Rectangle include,
            Rectangle exclude,
            MotionDetectionSensitivity sensitivity)
        {
            this.IncludeWindow = include;
            this.ExcludeWindow = exclude;
            this.Sensitivity = sensitivity;
        }

        /// <summary>
        /// Gets the rectangular region the activity is to be measured in.
        /// </summary>
        public Rectangle IncludeWindow { get; private set; }

        /// <summary>
        /// Gets the rectangular area excluded from the measurements.
        /// </summary>
        public Rectangle ExcludeWindow { get; private set; }

        /// <summary>
        /// Gets the settings by which motion is detected.
        /// </summary>
        public MotionDetectionSensitivity Sensitivity { get; private set; }

        /// <summary>
        /// Unlike the other properties, the camera is settable after construction and may stay
        /// null.
        /// </summary>
        public Camera Camera { get; set; }
    }
}
