/*
 * Exception the request parser throws for any unusable streaming request: unreadable HTTP, a
 * non-GET method, a bad identifier or a bad position. It has the usual four constructors,
 * including the serialization one used with [Serializable].
 */
using System;
using System.Runtime.Serialization;

namespace Services.Components.StreamingSessions.Private
{
    [Serializable]
    internal class StreamingRequestException : Exception
    {
        public StreamingRequestException()
        {
        }

        public StreamingRequestException(string message)
            : base(message)
        {
        }

        public StreamingRequestException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected StreamingRequestException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
