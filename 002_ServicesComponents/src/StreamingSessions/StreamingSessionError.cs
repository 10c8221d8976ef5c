namespace Services.Components.StreamingSessions
{
    /// <summary>
    /// Why a streaming session failed.
    /// </summary>
    public enum StreamingSessionError
    {
        /// <summary>
        /// The camera could not be reached.
        /// </summary>
        NoContact,

        /// <summary>
        /// The camera refused the credentials.
        /// </summary>
        UnauthorizedAccess,

        /// <summary>
        /// Any other media error.
        /// </summary>
        Unknown
    }
}
