/*
 * Defines a serializable remote access setup exception for certificate conversion failures, which
 * the converter raises when PFX export fails and then wraps in CertificateException.
 */
using System;
using System.Runtime.Serialization;
using Services.Components.RemoteAccess.Private;

namespace Services.Components.RemoteAccess.Certificates.Private
{
    [Serializable]
    internal class CertificateConversionException : RemoteAccessSetupException
    {
        public CertificateConversionException(string message = null, Exception innException = null) : base(message, innException)
        {
        }       
        protected CertificateConversionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
