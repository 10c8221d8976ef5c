/*
 * Defines the failures raised when listing network shares. ListSharesException is the base, and
 * CredentialsException and NoContactException derive from it. Callers can catch every listing
 * failure at once or handle the credential and contact cases separately.
 */
using System;
using System.Runtime.Serialization;

namespace Core.Components.Shares
{
    [Serializable]
    public class ListSharesException : Exception
    {
        public ListSharesException(string message = null, Exception innerException = null)
            : base(message, innerException) { }

        /// <summary>
        /// Serialization constructor, which lets the Serializable attribute rebuild the exception
        /// from SerializationInfo.
        /// </summary>
        protected ListSharesException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class CredentialsException : ListSharesException
    {
        public CredentialsException(string message = null, Exception innerException = null)
            : base(message, innerException) { }

        protected CredentialsException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class NoContactException : ListSharesException
    {
        public NoContactException(string message = null, Exception innerException = null)
            : base(message, innerException) { }

        protected NoContactException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
