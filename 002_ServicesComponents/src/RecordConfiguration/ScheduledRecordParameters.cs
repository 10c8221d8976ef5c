/*
 * Mutable holder for one scheduled recording's settings: the camera, its record configuration, a
 * motion detection window, a multistreaming switch and two change flags, all set by callers.
 */
using Services.Components.Cameras;
using Services.Components.MotionDetection.Vmd;

namespace Services.Components.RecordConfiguration
{
    public class ScheduledRecordParameters
    {
        public bool IsMultistreamingEnabled { get; set; }

        public bool HasLowSwitchChanged { get; set; }

        public VapixCamera VapixDevice { get; set; }

        public ScheduledRecordConfiguration ScheduledRecordConfiguration { get; set; }

        public MotionDetectionWindow MotionDetectionWindow { get; set; }

        public bool IsStorageUpdated { get; set; }
    }
}
