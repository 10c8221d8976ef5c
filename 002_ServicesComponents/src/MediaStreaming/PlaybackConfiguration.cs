/*
 * Immutable description of one playback: which recording, when it started, how long it runs and
 * where playback should begin. Only the identifier is checked for null; the times and spans are
 * stored exactly as given.
 */
using System;

using Telvonex.Core;

namespace Services.Components.MediaStreaming
{
    public class PlaybackConfiguration
    {
        private readonly string recordingIdentifier;
        private readonly DateTime recordingStartTime;
        private readonly TimeSpan duration;
        private readonly TimeSpan initialPosition;

        public PlaybackConfiguration(string recordingIdentifier, DateTime recordingStartTime, TimeSpan duration, TimeSpan initialPosition)
        {
            // Fully qualified because the file imports Telvonex.Core but not its Contracts
            // namespace.
            Telvonex.Core.Contracts.Parameter.RequiresNotNull(recordingIdentifier, "recordingIdentifier");

            this.recordingIdentifier = recordingIdentifier;
            this.recordingStartTime = recordingStartTime;
            this.duration = duration;
            this.initialPosition = initialPosition;
        }

        public string RecordingIdentifier { get { return recordingIdentifier; } }

        public DateTime RecordingStartTime { get { return recordingStartTime; } }

        public TimeSpan Duration { get { return duration; } }
        
        public TimeSpan InitialPosition { get { return initialPosition; } }
    }
}
