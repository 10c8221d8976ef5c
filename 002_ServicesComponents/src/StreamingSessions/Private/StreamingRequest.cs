/*
 * Result of parsing a streaming request: the Guid taken from the first URI path segment and an
 * optional start position, null when the query held no position part.
 */
using System;

namespace Services.Components.StreamingSessions.Private
{
    internal class StreamingRequest
    {
        private readonly Guid identifier;
        private readonly TimeSpan? position;

        public StreamingRequest(Guid identifier, TimeSpan? position = null)
        {
            this.identifier = identifier;
            this.position = position;
        }

        public Guid Identifier
        {
            get { return identifier; }
        }

        public TimeSpan? Position
        {
            get { return position; }
        }
    }
}
