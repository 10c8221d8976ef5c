namespace Core.Components.NetworkAttachedStorage
{
    using System;

    /// <summary>
    /// Insufficient space for add user exception.
    /// </summary>
    [Serializable]
    public class NasInsufficientSpaceException : NasException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NasInsufficientSpaceException" /> class.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public NasInsufficientSpaceException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
