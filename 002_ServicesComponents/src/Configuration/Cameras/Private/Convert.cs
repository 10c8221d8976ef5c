/*
 * Produces a record configuration matching the given one except for a literal false in the fourth
 * constructor position.
 */
using Services.Components.RecordConfiguration;

namespace Services.Components.Configuration.Cameras.Private
{
    internal static class Convert
    {
        /// <summary>
        /// Every property is passed back in its original order, and false replaces the input's
        /// value between StorageId and Schedules. A null argument throws NullReferenceException at
        /// the first property read.
        /// </summary>
        public static CameraRecordConfiguration ToDisabledConfiguration(CameraRecordConfiguration cameraRecordConfiguration)
        {
            return new CameraRecordConfiguration(cameraRecordConfiguration.RecordingType, cameraRecordConfiguration.StreamProfile, cameraRecordConfiguration.StorageId, false, cameraRecordConfiguration.Schedules, cameraRecordConfiguration.MotionDetectionWindow, cameraRecordConfiguration.ActiveScheduleIds, cameraRecordConfiguration.PreBuffer, cameraRecordConfiguration.PostBuffer, cameraRecordConfiguration.ConditionDescriptions, cameraRecordConfiguration.EnabledActionRuleNames);

        }
    }
}
