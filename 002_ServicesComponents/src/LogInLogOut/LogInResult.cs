namespace Services.Components.LogInLogOut
{
    /// <summary>
    /// The result of a log in attempt.
    /// </summary>
    public enum LogInResult
    {
        /// <summary>
        /// Username and password was correct and at least one device was found.
        /// </summary>
        Ok,

        /// <summary>
        /// The password was incorrect.
        /// </summary>
        InvalidCredentials,

        /// <summary>
        /// Could not communicate with the device.
        /// </summary>
        NoContact,

        /// <summary>
        /// User cancelled the operation.
        /// </summary>
        Canceled,

        /// <summary>
        /// The site has been removed from the cloud service.
        /// </summary>
        SiteRemoved,

        /// <summary>
        /// The selected site's cameras and recorders could not be loaded.
        /// </summary>
        SiteSyncFailed
    }
}
