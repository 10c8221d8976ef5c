/*
 * Provides the base serializable exception for remote access setup failures. The protected
 * constructor supports runtime deserialization, and CertificateConversionException derives from
 * it.
 */
using System;
using System.Runtime.Serialization;

namespace Services.Components.RemoteAccess.Private
{
    [Serializable]
    internal class RemoteAccessSetupException : Exception
    {
        public RemoteAccessSetupException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }        
 protected RemoteAccessSetupException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
