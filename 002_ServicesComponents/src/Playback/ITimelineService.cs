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

        /// <summary>Gets or sets the position; setting it moves the clock unless previewing.</summary>
        DateTime Position { get; set; }

        /// <summary>Gets or sets whether the timeline is previewing; ending a preview moves the clock there.</summary>
        bool IsPreviewing { get; set; }

        /// <summary>Gets the recording clip.</summary>
        RecordingClip RecordingClip { get; }
    }
}
