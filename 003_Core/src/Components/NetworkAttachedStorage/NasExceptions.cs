/*
 * Defines the NAS exception base and NasProtocolException, which is thrown for malformed or error
 * replies; both take an optional message and inner exception.
 */
namespace Core.Components.NetworkAttachedStorage
{
    using System;

    [Serializable]
    public class NasException : Exception
    {
        public NasException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class NasProtocolException : NasException
    {
        public NasProtocolException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
