namespace Services.Components.MotionDetection.Vmd2
{
    /// <summary>
    /// Enumerates possible Vmd2 statuses returned from an operation.
    /// </summary>
    /// <seealso cref="IVmd2Service"/>
    public enum Vmd2Status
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
        /// The device could not be reached on the network.
        /// </summary>
        NoContact,
        
        /// <summary>
        /// The password is wrong.
        /// </summary>
        InvalidCredentials,
        
        /// <summary>
        /// An error has occurred.
        /// </summary>
        Error
    }
}
