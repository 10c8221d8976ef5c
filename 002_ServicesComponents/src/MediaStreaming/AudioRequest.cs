namespace Services.Components.MediaStreaming
{
    /// <summary>
    /// Enumerates the audio request states.
    /// </summary>
    public enum AudioRequest
    {
        /// <summary>
        /// A stream without audio is an error.
        /// </summary>
        AudioRequired,

        /// <summary>
        /// No audio in the stream.
        /// </summary>
        NoAudio,

        /// <summary>
        /// An optional audio stream.
        /// </summary>
        Unessential
    }
}
