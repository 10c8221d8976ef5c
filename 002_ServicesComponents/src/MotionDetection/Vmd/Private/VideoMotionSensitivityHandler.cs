namespace Services.Components.MotionDetection.Vmd.Private
{
    using System.Linq;

    /// <summary>
    /// The class responsible for handling the sensitivity.
    /// </summary>
    internal class VideoMotionSensitivityHandler : IVideoMotionSensitivityHandler
    {
        /// <summary>
        /// Stored without a null check; a null here only fails when a preset level is requested.
        /// </summary>
        private readonly IPredefinedVideoMotionSensitivities predefinedVideoMotionSensitivities;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoMotionSensitivityHandler"/> class.
        /// </summary>
        /// <param name="predefinedVideoMotionSensitivities">
        /// The predefined video motion sensitivities.
        /// </param>
        public VideoMotionSensitivityHandler(IPredefinedVideoMotionSensitivities predefinedVideoMotionSensitivities)
        {
            this.predefinedVideoMotionSensitivities = predefinedVideoMotionSensitivities;
        }

        /// <summary>
        /// Gets the video motion sensitivity.
        /// </summary>
        /// <param name="sensitivity">
        /// The sensitivity.
        /// </param>
        /// <param name="includeWindow">
        /// The include window.
        /// </param>
        /// <returns>
        /// A <see cref="VideoMotionSensitivity"/>.
        /// </returns>
        public VideoMotionSensitivity GetVideoMotionSensitivity(MotionDetectionSensitivity sensitivity, MotionDetectionWindow includeWindow)
        {
            // Preset levels ignore the window entirely; only Custom and unknown values read from
            // includeWindow, so includeWindow may be null for the four presets but not otherwise.
            switch (sensitivity)
            {
                case MotionDetectionSensitivity.Low:
                    return this.predefinedVideoMotionSensitivities.Low;
                case MotionDetectionSensitivity.Medium:
                    return this.predefinedVideoMotionSensitivities.Medium;
                case MotionDetectionSensitivity.High:
                    return this.predefinedVideoMotionSensitivities.High;
                case MotionDetectionSensitivity.VeryHigh:
                    return this.predefinedVideoMotionSensitivities.VeryHigh;
                case MotionDetectionSensitivity.Custom:
                    return new VideoMotionSensitivity(
                        includeWindow.ObjectSize,
                        includeWindow.History,
                        includeWindow.Sensitivity,
                        MotionDetectionSensitivity.Custom);
                // Any unrecognised enum value is treated the same as Custom.
                default:
                    return new VideoMotionSensitivity(
                        includeWindow.ObjectSize,
                        includeWindow.History,
                        includeWindow.Sensitivity,
                        MotionDetectionSensitivity.Custom);
            }
        }

        /// <summary>
        /// Gets the motion detection sensitivity.
        /// </summary>
        /// <param name="window">
        /// The window.
        /// </param>
        /// <returns>
        /// A <see cref="MotionDetectionSensitivity"/>.
        /// </returns>
        public MotionDetectionSensitivity GetMotionDetectionSensitivity(MotionDetectionWindow window)
        {
            var videoMotionSensitivity = new VideoMotionSensitivity(
                window.ObjectSize,
                window.History,
                window.Sensitivity,
                MotionDetectionSensitivity.Custom);

            // Matching uses VideoMotionSensitivity.Equals, which ignores Name, so the Custom name
            // on the probe does not prevent a match. This reads the static SensitivityLevels list
            // rather than the injected instance.
            var sensitivities = from s in PredefinedVideoMotionSensitivities.SensitivityLevels where s.Equals(videoMotionSensitivity) select s;

            if (sensitivities.Any())
            {
                // If several presets share the same three values, the first in SensitivityLevels
                // wins.
                return sensitivities.First().Name;
            }

            return MotionDetectionSensitivity.Custom;
        }
    }
}
