/*
 * Exception type carrying an optional message and inner exception, with a serialization
 * constructor.
 */
namespace Services.Components.RemoteAccess.Certificates
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CertificateException : Exception
    {
        public CertificateException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing; restores the base exception's saved state.
        /// </summary>
        protected CertificateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
