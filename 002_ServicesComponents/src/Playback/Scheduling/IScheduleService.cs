namespace Services.Components.Playback.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Services.Components.Cameras;
    using Services.Components.Recordings;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The members of <see cref="ScheduleService" />.
    /// </summary>
    public interface IScheduleService
    {
        /// <summary>Occurs when schedule triggered.</summary>
        event EventHandler<ScheduleTriggeredEventArgs> ScheduleTriggered;

        /// <summary>Occurs when search status updated.</summary>
        event EventHandler<SearchStatusEventArgs> SearchStatusUpdated;

        /// <summary>
        /// Play in the recording related to the provided timestamp. If no position is provided, the recording starts at the first possible recording
        /// following current clock position. If position does not map onto any clip, it triggers the next clip to start playing.
        /// </summary>
        /// <param name="position">
        /// The position in playback time. E.g. <see cref="DateTime.MinValue"/> for the very first recording, and <see cref="DateTime.MaxValue"/> for the
        /// end of the last recording.
        /// </param>
        /// <returns>True if the recording was initiated, false if not (e.g. because there are currently no recordings).</returns>
        bool PlayRecording(DateTime? position = null);

        /// <summary>Play next recording.</summary>
        void PlayNextRecording();

        /// <summary>Play previous recording.</summary>
        void PlayPreviousRecording();

        /// <summary>Move to previous recording end.</summary>
        void MoveToPreviousRecordingEnd(TimeSpan endOffset);

        /// <summary>Has recording.</summary>
        bool HasRecording(DateTime position);
    }
}
