/*
 * Holds one camera's recording setup: recording type, stream profile, storage id, schedules,
 * motion window, pre/post buffers, trigger conditions and enabled action rule names. The
 * constructor checks and stores everything once, and every property has a private setter, so the
 * object is read-only after construction. Optional collections left null stay null rather than
 * becoming empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telvonex.Core.Contracts;
using Telvonex.Vapix.ActionRules;
using Services.Components.MotionDetection.Vmd;
using Services.Components.RecordSchedule;
using Services.Components.StreamProfiles;

namespace Services.Components.RecordConfiguration
{
    public class CameraRecordConfiguration
    {
        public CameraRecordConfiguration(RecordingType type, StreamProfile profile, string storageId, bool isEnabled, IList<WeeklySchedule> schedules, MotionDetectionWindow motionDetectionWindow, IList<string> activeScheduleIds = null, int preBuffer = 0, int postBuffer = 0, IEnumerable<EventDescription> conditionDescriptions = null, IEnumerable<string> enabledActionRuleNames = null)
        {
            // Only the profile and the two buffers are checked; storageId, schedules and
            // motionDetectionWindow may be null.
            Parameter.RequiresNotNull(profile);
            // Zero is allowed for both buffers and is their default.
            Parameter.Requires(preBuffer >= 0, "preBuffer must not be a negative number");
            Parameter.Requires(postBuffer >= 0, "postBuffer must not be a negative number");

            RecordingType = type;
            StreamProfile = profile;
            StorageId = storageId;
            if (schedules != null)
                Schedules = new ReadOnlyCollection<WeeklySchedule>(schedules);

            if (activeScheduleIds != null)
                ActiveScheduleIds = new ReadOnlyCollection<string>(activeScheduleIds);

            IsEnabled = isEnabled;
            MotionDetectionWindow = motionDetectionWindow;
            // The action rule names and condition descriptions are stored as the given sequences,
            // not copied or wrapped.
            EnabledActionRuleNames = enabledActionRuleNames;
            PreBuffer = preBuffer;
            PostBuffer = postBuffer;
            ConditionDescriptions = conditionDescriptions;
        }

        public RecordingType RecordingType { get; private set; }

        public StreamProfile StreamProfile { get; private set; }

        public ReadOnlyCollection<WeeklySchedule> Schedules { get; private set; }

        public ReadOnlyCollection<string> ActiveScheduleIds { get; private set; }

        public bool IsEnabled { get; private set; }

        public int PreBuffer { get; private set; }

        public int PostBuffer { get; private set; }

        public IEnumerable<EventDescription> ConditionDescriptions { get; private set; }

        public string StorageId { get; private set; }

        public MotionDetectionWindow MotionDetectionWindow { get; private set; }

        public IEnumerable<string> EnabledActionRuleNames { get; private set; }
    }
}
