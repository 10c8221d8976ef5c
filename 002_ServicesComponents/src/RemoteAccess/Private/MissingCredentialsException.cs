/*
 * Signals that no token credentials exist for remote storage access. Because it derives from
 * CertificateException, handlers for that base type also catch it, and the protected constructor
 * supports serialization.
 */
namespace Services.Components.RemoteAccess.Private
{
    using System;
    using System.Runtime.Serialization;

    using Services.Components.RemoteAccess.Certificates;

    [Serializable]
    internal class MissingCredentialsException : CertificateException
    {
        public MissingCredentialsException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        protected MissingCredentialsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
