namespace Services.Components.Playback
{
    using System;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Services.Components.Cameras;
    using Services.Components.Playback.Scheduling;

    /// <summary>
    ///     The members of <see cref="TimelineService" />.
    /// </summary>
    public interface ITimelineService
    {
        /// <summary>
        /// Occurs when the clock has synchronized to a new position on the timeline.
        /// </summary>
        event EventHandler<TickEventArgs> Tick;

        /// <summary>Gets the position.</summary>
        DateTime Position { get; }

        /// <summary>Gets the is previewing.</summary>
        bool IsPreviewing { get; }

        /// <summary>Gets the recording clip.</summary>
        RecordingClip RecordingClip { get; }
    }
}
