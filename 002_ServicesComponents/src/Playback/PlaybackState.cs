namespace Services.Components.Playback
{
    /// <summary>
    /// The playback state.
    /// </summary>
    public enum PlaybackState
    {
        /// <summary>
        /// Playback has been stopped
        /// </summary>
        Stopped,

        /// <summary>
        /// Playback has been started
        /// </summary>
        Playing,

        /// <summary>
        /// Playback has been paused
        /// </summary>
        Paused
    }
}
