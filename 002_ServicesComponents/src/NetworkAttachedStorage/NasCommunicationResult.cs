namespace Services.Components.NetworkAttachedStorage
{
    /// <summary>
    /// Enumerates possible NAS communications results returned from an operation.
    /// </summary>
    public enum NasCommunicationResult
    {
        /// <summary>
        /// The status is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The operation was successful.
        /// </summary>
        Ok,

        /// <summary>
        /// Protocol error.
        /// </summary>
        ProtocolError,

        /// <summary>
        /// Authentication error.
        /// </summary>
        AuthenticationError,

        /// <summary>
        /// Communication error.
        /// </summary>
        CommunicationError,

        /// <summary>
        /// Insufficient space error.
        /// </summary>
        InsufficientSpaceError,

        /// <summary>
        /// Camera for configuration has manual settings.
        /// </summary>
        ContainsManualConfiguredCameras
    }
}
