/*
 * Event argument types for streaming sessions: one reports that a client connected at a
 * ConnectionPoint, the other pairs a ConnectionPoint with the StreamingSessionError raised there.
 * Both store their constructor arguments as given, without null checks, and expose them through
 * read-only properties.
 */
using System;

namespace Services.Components.StreamingSessions
{
    public class StreamingClientConnectedEventArgs : EventArgs
    {
        private readonly ConnectionPoint connectionPoint;

        public StreamingClientConnectedEventArgs(ConnectionPoint connectionPoint)
        {
            this.connectionPoint = connectionPoint;
        }

        public ConnectionPoint ConnectionPoint
        {
            get { return connectionPoint; }
        }
    }

    public class StreamingSessionErrorEventArgs : EventArgs
    {
        private readonly ConnectionPoint connectionPoint;
        private readonly StreamingSessionError error;

        public StreamingSessionErrorEventArgs(ConnectionPoint connectionPoint, StreamingSessionError error)
        {
            this.connectionPoint = connectionPoint;
            this.error = error;
        }

        public ConnectionPoint ConnectionPoint
        {
            get { return connectionPoint; }
        }

        public StreamingSessionError Error
        {
            get { return error; }
        }
    }
}
