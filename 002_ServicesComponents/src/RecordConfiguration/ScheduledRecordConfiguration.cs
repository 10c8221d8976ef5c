using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telvonex.Core.Contracts;
using Telvonex.Vapix.ActionRules;

namespace Services.Components.RecordConfiguration
{
    /// <summary> What recordings are going to be captured.</summary>
    public class ScheduledRecordConfiguration
    {
        /// <summary> Store configuration for device recording.</summary>
        /// <param name="type">What recording are you interested in.</param>
        /// <param name="storageId">Storage ID. Unless set to filesystem nothing is going to be recorded.</param>
        /// <param name="isEnabled">Is recording enabled or disabled. Doesn't do anything, doesn't record.</param>
        /// <param name="activeScheduleIds">Schedule IDs you want to record at. Device scheduler must be set to device timezone.</param>
        /// <param name="streamProfileName">Stream profile name to record. Only view-type profile supported. View-type stream profile should support at least 25fps upscaled and 50 fps streamed. Default string.Emtpy means camera will chose appropriate stream for recording.</param>
        /// <param name="preBuffer">Specify pre buffer for event based recording. No effect if recording is continuous or manual.</param>
        /// <param name="postBuffer">Specify post buffer for event based recording. No effect if recording is continuous or manual.</param>
        /// <param name="conditionDescriptions">Specify event conditons used for event based recording. No effect if recording is continuous or manual. </param>
        public ScheduledRecordConfiguration(RecordingType type, string storageId, bool isEnabled, string streamProfileName,
            IList<string> activeScheduleIds = null, int preBuffer = 0, int postBuffer = 0,
            IEnumerable<EventDescription> conditionDescriptions = null)
        {
            // Buffers must be zero or more. Zero is the default and gives no buffer around events.
            Parameter.Requires(preBuffer >= 0, "preBuffer must not be a negative number");
            Parameter.Requires(postBuffer >= 0, "postBuffer must not be a negative number");

            // With a null argument ActiveScheduleIds stays null rather than becoming an empty
            // collection, so readers must check for null.
            if (activeScheduleIds != null)
            {
                // The read-only view wraps the caller's list without copying it. Later changes
                // made to that list through the caller's reference show up here.
                this.ActiveScheduleIds = new ReadOnlyCollection<string>(activeScheduleIds);
            }

            this.RecordingType = type;
            this.StorageId = storageId;
            this.IsEnabled = isEnabled;
            this.PreBuffer = preBuffer;
            this.PostBuffer = postBuffer;
            // Stored as given. It may be null, and a lazy sequence is enumerated again by each
            // reader.
            this.ConditionDescriptions = conditionDescriptions;
            // Not checked for null or empty. It is stored exactly as passed.
            this.StreamProfileName = streamProfileName;
        }

        /// <summary> Get recording type. </summary>
        public RecordingType RecordingType { get; private set; }

        /// <summary> Get Active schedule IDs.</summary>
        public ReadOnlyCollection<string> ActiveScheduleIds { get; private set; }

        /// <summary> Get Storage device ID.</summary>
        public string StorageId { get; private set; }

        /// <summary> Flag indicating whether record configuration is enabled or not.</summary>
        public bool IsEnabled { get; private set; }

        /// <summary> PreBuffer time in seconds.</summary>
        public int PreBuffer { get; private set; }

        /// <summary> PostBuffer time in seconds.</summary>
        public int PostBuffer { get; private set; }

        /// <summary> Event conditions that need to be triggered for recording to start.</summary>
        public IEnumerable<EventDescription> ConditionDescriptions { get; private set; }

        /// <summary> Stream profile name.</summary>
        public string StreamProfileName { get; private set; }
    }
}
