namespace Services.Components.MotionDetection.Vmd.Private
{
    using System.Collections.Generic;

    /// <summary>
    /// Four fixed presets; as the level rises the threshold falls and the block count rises, while
    /// minBlocks stays 90.
    /// </summary>
    internal class PredefinedVideoMotionSensitivities : IPredefinedVideoMotionSensitivities
    {
        public PredefinedVideoMotionSensitivities()
        {
            this.Low = new VideoMotionSensitivity(
                threshold: 25, 
                numberOfBlocks: 60, 
                minBlocks: 90, 
                sensitivity: MotionDetectionSensitivity.Low);
            this.Medium = new VideoMotionSensitivity(
                threshold: 19,
                numberOfBlocks: 70, 
                minBlocks: 90, 
                sensitivity: MotionDetectionSensitivity.Medium);
            this.High = new VideoMotionSensitivity(
                threshold: 12, 
                numberOfBlocks: 80, 
                minBlocks: 90, 
                sensitivity: MotionDetectionSensitivity.High);
            this.VeryHigh = new VideoMotionSensitivity(
                threshold: 7, 
                numberOfBlocks: 90, 
                minBlocks: 90, 
                sensitivity: MotionDetectionSensitivity.VeryHigh);

            // The static list is replaced by every new instance, so it stays null until one has
            // been constructed.
            SensitivityLevels = new[] { this.Low, this.Medium, this.High, this.VeryHigh };
        }

        public static IEnumerable<VideoMotionSensitivity> SensitivityLevels { get; private set; }

        public VideoMotionSensitivity Low { get; private set; }

        public VideoMotionSensitivity Medium { get; private set; }

        public VideoMotionSensitivity High { get; private set; }

        public VideoMotionSensitivity VeryHigh { get; private set; }
    }
}
