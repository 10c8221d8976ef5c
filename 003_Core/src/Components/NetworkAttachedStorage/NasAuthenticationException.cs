namespace Core.Components.NetworkAttachedStorage
{
    using System;

    /// <summary>
    /// Nas Authentication Exception
    /// </summary>
    [Serializable]
    public class NasAuthenticationException : NasException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NasAuthenticationException" /> class.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public NasAuthenticationException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
