namespace Services.Components.ProductUpdates
{
    /// <summary>
    /// Enumerates possible results returned when checking for product updates.
    /// </summary>
    /// <seealso cref="IProductUpdatesService"/>
    public enum UpdateResult
    {
        /// <summary>
        /// The software on the device is up to date.
        /// </summary>
        UpToDate,
        
        /// <summary>
        /// There is a new version of the software available.
        /// </summary>
        NewVersionExists,
        
        /// <summary>
        /// Contact with the device could not be established.
        /// </summary>
        NoContact,
        
        /// <summary>
        /// An error occurred when checking for updates.
        /// </summary>
        Error,
        
        /// <summary>
        /// The update check was cancelled by the user.
        /// </summary>
        Canceled
    }
}
