/*
 * Builds four fixed video motion sensitivity presets. Each has a smaller object size and a higher
 * sensitivity than the one before, and all share a history of 90. They are exposed one by one and
 * as a list ordered from Low to VeryHigh.
 */
namespace Services.Components.MotionDetection.Vmd.Private
{
    using System.Collections.Generic;

    internal class PredefinedVideoMotionSensitivities : IPredefinedVideoMotionSensitivities
    {
        public PredefinedVideoMotionSensitivities()
        {
            this.Low = new VideoMotionSensitivity(
                objectSize: 25, 
                sensitivity: 60, 
                history: 90, 
                name: MotionDetectionSensitivity.Low);
            this.Medium = new VideoMotionSensitivity(
                objectSize: 19,
                sensitivity: 70, 
                history: 90, 
                name: MotionDetectionSensitivity.Medium);
            this.High = new VideoMotionSensitivity(
                objectSize: 12, 
                sensitivity: 80, 
                history: 90, 
                name: MotionDetectionSensitivity.High);
            this.VeryHigh = new VideoMotionSensitivity(
                objectSize: 7, 
                sensitivity: 90, 
                history: 90, 
                name: MotionDetectionSensitivity.VeryHigh);

            // This static list is replaced on every construction with that instance's preset
            // objects. It stays null until the first instance is created.
            SensitivityLevels = new[] { this.Low, this.Medium, this.High, this.VeryHigh };
        }

        public static IEnumerable<VideoMotionSensitivity> SensitivityLevels { get; private set; }

        public VideoMotionSensitivity Low { get; private set; }

        public VideoMotionSensitivity Medium { get; private set; }

        public VideoMotionSensitivity High { get; private set; }

        public VideoMotionSensitivity VeryHigh { get; private set; }
    }
}
