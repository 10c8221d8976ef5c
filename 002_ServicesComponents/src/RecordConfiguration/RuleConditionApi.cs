/*
 * Builds the topic strings and event descriptions used as recording rule conditions: three motion
 * triggers and four storage states. Topics are combined from filter parts once, when the type is
 * initialised. Storage events pair a disk id filter with one state item set to "1" or "0".
 */
namespace Services.Components.RecordConfiguration
{
    using System.Globalization;

    using Telvonex.Vapix.ActionRules;

    /// <summary>
    /// The camera events the client's rules start on or depend on.
    /// </summary>
    public static class RuleConditionApi
    {
        private const string DiskId = "disk_id";

        /// <summary>
        /// ScheduledRecordingService compares a rule's first condition topic with these three
        /// public topics to tell the motion kinds apart, so changing one changes how existing rules
        /// on cameras are read back.
        /// </summary>
        public static readonly string VideoMotionDetectionTopic = TopicFilter.Combine(TopicFilter.CreateOnvif("VideoAnalytics"), TopicFilter.CreateTelvonex("MotionDetection"));

        public static readonly string PirMotionDetectionTopic = TopicFilter.Combine(TopicFilter.CreateOnvif("Device"), TopicFilter.CreateTelvonex("Sensor"), TopicFilter.CreateTelvonex("PIR"));

        public static readonly string EnhancedMotionDetectionTopic = TopicFilter.Combine(TopicFilter.CreateOnvif("RuleEngine"), TopicFilter.CreateTelvonex("VMD3"));

        /// <summary>
        /// The available, full and locked events share this topic and differ only in the item name;
        /// disruption uses its own topic.
        /// </summary>
        private static readonly string StorageStatusTopic = TopicFilter.Combine(TopicFilter.CreateOnvif("Storage"), TopicFilter.CreateTelvonex("Status"));

        private static readonly string StorageDisruptionTopic = TopicFilter.Combine(TopicFilter.CreateTelvonex("Storage"), TopicFilter.CreateTelvonex("Disruption"));

        /// <summary>Motion in the motion window (any window when the id is null).</summary>
        public static EventDescription VideoMotionDetectionEvent(string windowId)
        {
            // A null window id gives no message filter, so the event matches motion in any window.
            return new EventDescription(VideoMotionDetectionTopic, windowId == null ? null : MessageFilter.Create("window", windowId));
        }

        public static EventDescription PirMotionDetectionEvent()
        {
            return new EventDescription(PirMotionDetectionTopic, MessageFilter.Create("state", "1"));
        }

        public static EventDescription EnhancedMotionDetectionEvent()
        {
            return new EventDescription(EnhancedMotionDetectionTopic, MessageFilter.Create("active", "1"));
        }

        /// <summary>The disk is (or is not) available.</summary>
        public static EventDescription StorageAvailableEvent(string diskId, bool isAvailable = true)
        {
            // isAvailable defaults to true; passing false builds the event for a disk that is not
            // available.
            return StorageEvent(StorageStatusTopic, diskId, "available", isAvailable);
        }

        public static EventDescription StorageFullEvent(string diskId, bool isFull)
        {
            return StorageEvent(StorageStatusTopic, diskId, "full", isFull);
        }

        public static EventDescription StorageLockedEvent(string diskId, bool isLocked)
        {
            return StorageEvent(StorageStatusTopic, diskId, "locked", isLocked);
        }

        public static EventDescription StorageDisruptionEvent(string diskId, bool isDisrupted)
        {
            return StorageEvent(StorageDisruptionTopic, diskId, "disruption_active", isDisrupted);
        }

        private static EventDescription StorageEvent(string topic, string diskId, string item, bool value)
        {
            // For example, StorageFullEvent("d", true) gives the status topic filtered on disk_id
            // "d" and full "1". Both filters are joined with And, so both must match. Invariant
            // culture keeps the digit independent of the machine's locale.
            return new EventDescription(topic, MessageFilter.And(MessageFilter.Create(DiskId, diskId), MessageFilter.Create(item, (value ? 1 : 0).ToString(CultureInfo.InvariantCulture))));
        }
    }
}
