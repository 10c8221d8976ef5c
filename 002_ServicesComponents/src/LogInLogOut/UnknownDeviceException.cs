using System;
using Telvonex.Core;

namespace Services.Components.LogInLogOut
{
    /// <summary>
    /// UnknownDeviceException is thrown when a log in attempt is made but since the serial number
    /// does not match it is not possible to determine if the device is still the device whose access
    /// credentials are know. This can happen if the user does a factory default and thereby change the
    /// credentials but without the application having any knowledge about it. If this is the last known
    /// consequence is that the user is provided with a new dedicated view.
    /// </summary>
    [Serializable]
    public class UnknownDeviceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnknownDeviceException"/> class.
        /// </summary>
        public UnknownDeviceException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
