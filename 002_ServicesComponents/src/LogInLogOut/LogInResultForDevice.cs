namespace Services.Components.LogInLogOut
{
    /// <summary>
    /// Enumerates possible log in results for an attempted connection to a device.
    /// </summary>
    /// <seealso cref="IDeviceLogInService"/>
    public enum LogInResultForDevice
    {
        /// <summary>
        /// Log in to the device was successful.
        /// </summary>
        Ok,
        
        /// <summary>
        /// The password is wrong.
        /// </summary>
        InvalidCredentials,
        
        /// <summary>
        /// A device could not be reached on the network.
        /// </summary>
        NoContact,
        
        /// <summary>
        /// The operation was cancelled by the user.
        /// </summary>
        Canceled
    }
}
