namespace Services.Components.Playback
{
    using System;

    using Core.Components.Settings;

    /// <summary>
    /// How far a camera's recording search has come.
    /// </summary>
    public enum SearchStatus
    {
        Searching,
        Scheduling,
        Completed
    }

    /// <summary>
    ///     How far a jump forward or backward moves the playback, in seconds.
    /// </summary>
    public interface IPlaybackJumpTimeSetting : IReadSetting<int>
    {
        /// <summary>Gets the jump as a time span.</summary>
        TimeSpan TimeSpanValue { get; }
    }

    internal class PlaybackJumpTimeSetting : ApplicationReadOnlySetting<int>, IPlaybackJumpTimeSetting
    {
        public PlaybackJumpTimeSetting()
            : base(10)
        {
        }

        public TimeSpan TimeSpanValue
        {
            get { return TimeSpan.FromSeconds(this.Value); }
        }
    }
}
