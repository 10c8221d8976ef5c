namespace Services.Components.Playback
{
    /// <summary>
    /// Enumerates the results of initializing playback.
    /// </summary>
    public enum SchedulerResult
    {
        /// <summary>
        /// The default value.
        /// </summary>
        None,

        /// <summary>
        /// Recordings in period requested during search.
        /// </summary>
        RecordingsFound,

        /// <summary>
        /// No Recordings in period requested during search.
        /// </summary>
        NoRecordingsFound,

        /// <summary>
        /// The camera could not be reached on the network.
        /// </summary>
        NoContact,

        /// <summary>
        /// The password is incorrect.
        /// </summary>
        InvalidCredentials,

        /// <summary>
        /// An error has occurred while performing Vapix calls.
        /// </summary>
        VapixError,

        /// <summary>
        /// The operation was cancelled by the user.
        /// </summary>
        Canceled,

        /// <summary>
        /// The camera can not do playback.
        /// </summary>
        Incapable
    }
}
