using System;
using Telvonex.Core;

namespace Services.Components.LogInLogOut
{
    /// <summary>
    /// WrongDeviceException is thrown when a log in attempt is made and the serial number
    /// does not match the serial number stored in the device access credentials. For instance,
    /// the user might have transferred the credentials to another similar device.
    /// </summary>
    [Serializable]
    public class WrongDeviceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WrongDeviceException"/> class.
        /// </summary>
        public WrongDeviceException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
