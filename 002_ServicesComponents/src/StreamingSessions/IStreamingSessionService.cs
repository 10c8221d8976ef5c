namespace Services.Components.StreamingSessions
{
    using System;
    using System.Net;

    /// <summary>
    /// A local HTTP server that streams the camera video of registered connection points to the
    /// players that ask for them with GET /{identifier}?position={ticks}.
    /// </summary>
    public interface IStreamingSessionService : IDisposable
    {
        /// <summary>
        /// Raised when a player got the OK for a connection point and its stream starts.
        /// </summary>
        event EventHandler<StreamingClientConnectedEventArgs> ClientConnected;

        /// <summary>
        /// Raised when a session's stream fails.
        /// </summary>
        event EventHandler<StreamingSessionErrorEventArgs> SessionErrorOccurred;

        /// <summary>
        /// Starts listening; can be done once.
        /// </summary>
        void Start();

        /// <summary>
        /// Gets the end point the players connect to.
        /// </summary>
        /// <returns>The listening end point.</returns>
        IPEndPoint GetConnectionEndPoint();

        /// <summary>
        /// Makes a live or playback connection point streamable under its identifier.
        /// </summary>
        /// <param name="connectionPoint">The connection point.</param>
        void RegisterConnectionPoint(ConnectionPoint connectionPoint);

        /// <summary>
        /// Removes the connection point of the identifier; later requests for it get 404.
        /// </summary>
        /// <param name="connectionPoint">The connection point.</param>
        void UnregisterConnectionPoint(ConnectionPoint connectionPoint);
    }
}
