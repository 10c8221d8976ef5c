/*
 * Internal serializable exception with an optional message and inner exception. Its protected
 * constructor lets the runtime rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Services.Components.RemoteAccess.Acap.Private
{
    [Serializable]
    internal class AcapBackupException : Exception
    {
        public AcapBackupException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }

        protected AcapBackupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
