/*
 * Accepts TCP connections from a server socket, reads a streaming request from each one, and
 * answers with an HTTP status line before running a media filter chain for that client. Connection
 * points live in a concurrent dictionary keyed by identifier, and Start must succeed before they
 * can be registered or unregistered. An unparsable request gets 400 and an unknown identifier gets
 * 404; both channels are then closed. An accepted request builds a live or playback filter thread
 * from the point's runtime type, writes 200, raises ClientConnected, and runs the chain, turning
 * media failures into SessionErrorOccurred.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.MediaStreaming;
using Telvonex.MediaStreaming.DataStreaming;
using Telvonex.MediaStreaming.Protocols.Http;
using Telvonex.Core.Logging;
using Services.Components.MediaStreaming;
using HttpVersion = Telvonex.MediaStreaming.Protocols.Http.HttpVersion;

namespace Services.Components.StreamingSessions.Private
{
    [SingleInstance]
    internal class StreamingSessionService : IStreamingSessionService
    {
        private readonly IStreamingRequestParser streamingRequestParser;
        private readonly ITcpDataChannelProvider tcpDataChannelProvider;
        private readonly IFilterThreadProvider filterThreadProvider;
        private readonly Func<IFilterThread, IFilterChainRunner> filterChainProvider;
        /// <summary>
        /// Keyed by ConnectionPoint.Identifier; written by the register and unregister calls and
        /// read by the connection handler whenever a request arrives.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConnectionPoint> connectionPoints;
        private readonly IServerSocket serverSocket;

        private bool isDisposed;
        /// <summary>
        /// Set only after serverSocket.Start returns, so if that call throws the flag stays false
        /// and Start may be called again.
        /// </summary>
        private bool isStarted;

        public event EventHandler<StreamingClientConnectedEventArgs> ClientConnected;
        public event EventHandler<StreamingSessionErrorEventArgs> SessionErrorOccurred;

        public StreamingSessionService(
            Func<Action<Socket>, IServerSocket> serverSocketProvider,
            IStreamingRequestParser streamingRequestParser,
            ITcpDataChannelProvider tcpDataChannelProvider,
            IFilterThreadProvider filterThreadProvider,
            Func<IFilterThread, IFilterChainRunner> filterChainProvider)
        {
            this.streamingRequestParser = streamingRequestParser;
            this.tcpDataChannelProvider = tcpDataChannelProvider;
            this.filterThreadProvider = filterThreadProvider;
            this.filterChainProvider = filterChainProvider;
            this.connectionPoints = new ConcurrentDictionary<Guid, ConnectionPoint>();

            // The socket is built in the constructor and given ReceiveConnection as its
            // Action<Socket>, so incoming sockets reach this instance's handler.
            this.serverSocket = serverSocketProvider(this.ReceiveConnection);
        }

        public void Start()
        {
            this.ThrowIfDisposed();

            // A second call fails here, before the socket is touched.
            Asserter.Requires(!this.isStarted, "This instance has already been started.");

            this.serverSocket.Start();
            this.isStarted = true;

            Log.Info("Started listening to {0}", this.serverSocket.GetLocalEndPoint());
        }

        public IPEndPoint GetConnectionEndPoint()
        {
            this.ThrowIfDisposed();
            // The endpoint is only asked of the socket after Start, since it is read from the
            // listening socket.
            this.ThrowIfNotStarted();

            return this.serverSocket.GetLocalEndPoint();
        }

        public void RegisterConnectionPoint(ConnectionPoint connectionPoint)
        {
            Parameter.RequiresNotNull(connectionPoint);
            this.ThrowIfDisposed();
            this.ThrowIfNotStarted();

            // TryAdd fails on any existing entry with the same identifier, even a different
            // object, and that case goes to Asserter.Fail instead of replacing it.
            if (this.connectionPoints.TryAdd(connectionPoint.Identifier, connectionPoint))
            {
                Log.Info("Registered {0}", connectionPoint);
            }
            else
            {
                Asserter.Fail("{0} was registered twice.", connectionPoint);
            }
        }

        public void UnregisterConnectionPoint(ConnectionPoint connectionPoint)
        {
            Parameter.RequiresNotNull(connectionPoint);
            this.ThrowIfDisposed();
            this.ThrowIfNotStarted();

            ConnectionPoint removedConnectionPoint;
            // Removal is by identifier, so the logged value is the stored instance, which may be a
            // different object from the argument.
            if (this.connectionPoints.TryRemove(connectionPoint.Identifier, out removedConnectionPoint))
            {
                Log.Info("Unregistered {0}", removedConnectionPoint);
            }
            else
            {
                Asserter.Fail("{0} was not registered or unregistered twice.", connectionPoint);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnClientConnected(StreamingClientConnectedEventArgs e)
        {
            this.RaiseEvent(this.ClientConnected, e);
        }

        protected virtual void OnSessionErrorOccurred(StreamingSessionErrorEventArgs e)
        {
            this.RaiseEvent(this.SessionErrorOccurred, e);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing; it is also set when disposing is false,
            // though managed resources are then left alone.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    Log.Debug("Disposing");
                    this.DisposeManagedResources();
                }

                this.isDisposed = true;
            }
        }

        /// <summary>
        /// A failed write is logged and swallowed so the caller can still close the channel.
        /// </summary>
        private static async Task HandleBadStreamingRequestAsync(WriteDataAsync writeDataAsync, StreamingRequestException e, CancellationToken ct)
        {
            Log.Warn("Could not parse streaming request: {0}", e);
            HttpResponse response = new HttpResponse(400, "Bad Request", HttpVersion.Version1_1);

            try
            {
                await writeDataAsync(response.ToByteArray(), ct);
            }
            catch (DataStreamingException exception)
            {
                Log.Warn("Could not send HTTP response: {0}", exception);
            }
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void ReceiveConnection(Socket socket)
        {
            // The handler runs without awaiting and with no cancellation; its task is passed to
            // FailOnFaulted instead of being observed here.
            this.ReceiveConnectionAsync(socket, CancellationToken.None)
                .FailOnFaulted();
        }

        private async Task ReceiveConnectionAsync(Socket socket, CancellationToken ct)
        {
            IExtendedDataChannel dataChannel = this.tcpDataChannelProvider.Create(socket);
            StreamingRequest streamingRequest = null;

            try
            {
                // On a StreamingRequestException streamingRequest stays null; other exceptions
                // leave this method with the channel open.
                streamingRequest = await this.streamingRequestParser.ParseAsync(dataChannel.ReadAsync, ct);
            }
            catch (StreamingRequestException e)
            {
                await HandleBadStreamingRequestAsync(dataChannel.WriteAsync, e, ct);
                dataChannel.Close();
            }

            // The null check stops a channel that already got a 400 and was closed from going
            // further.
            if (streamingRequest != null)
            {
                ConnectionPoint connectionPoint;

                // An unregistered point gets a 404, so clients cannot attach to a finished session.
                if (this.connectionPoints.TryGetValue(streamingRequest.Identifier, out connectionPoint))
                {
                    // The accepted channel is not closed here; it stays with the filter thread.
                    await this.AcceptStreamingRequestAsync(dataChannel, streamingRequest, connectionPoint, ct);
                }
                else
                {
                    await DenyStreamingRequestAsync(dataChannel, streamingRequest, ct);
                    dataChannel.Close();
                }
            }
        }

        private async Task AcceptStreamingRequestAsync(IExtendedDataChannel dataChannel, StreamingRequest streamingRequest, ConnectionPoint connectionPoint, CancellationToken ct)
        {
            Log.Info("Accepting streaming request to {0}, for position {1}.",
                connectionPoint,
                streamingRequest.Position);

            // Declared before the lambda because the closure reads the variable when it runs, so
            // it sees the thread assigned below.
            IFilterThread filterThread = null;

            // A receiver is used to check if an exception is due to the dataChannel being closed by the client.
            Action receiverStopped = () =>
            {
                filterThread.Interrupt();
            };

            filterThread = this.CreateFilterThread(connectionPoint, streamingRequest.Position, dataChannel, receiverStopped);
            IFilterChainRunner filterChainRunner = this.filterChainProvider(filterThread);

            // The thread and runner are created before the 200 is sent, so a failed write returns
            // without running the chain or raising ClientConnected.
            HttpResponse response = new HttpResponse(200, "OK", HttpVersion.Version1_1);

            try
            {
                await dataChannel.WriteAsync(response.ToByteArray(), ct);
            }
            catch (DataStreamingException e)
            {
                Log.Warn("Could not send HTTP response: {0}", e);
                Log.Warn("Aborting stream request.");
                return;
            }
            
            // Handlers run synchronously on this call, before the filter chain starts.
            this.OnClientConnected(new StreamingClientConnectedEventArgs(connectionPoint));

            await this.ExecuteFilterChainAsync(filterChainRunner, connectionPoint, ct);
        }

        /// <summary>
        /// The two specific catches come before MediaException so each maps to its own error value;
        /// any other MediaException becomes Unknown, and other exception types propagate to the
        /// caller's task.
        /// </summary>
        private async Task ExecuteFilterChainAsync(IFilterChainRunner filterChainRunner, ConnectionPoint connectionPoint, CancellationToken ct)
        {
            try
            {
                await filterChainRunner.ExecuteAsync(ct);
            }
            catch (NoContactException)
            {
                this.OnSessionErrorOccurred(new StreamingSessionErrorEventArgs(connectionPoint, StreamingSessionError.NoContact));
            }
            catch (UnauthorizedMediaAccessException)
            {
                this.OnSessionErrorOccurred(new StreamingSessionErrorEventArgs(connectionPoint, StreamingSessionError.UnauthorizedAccess));
            }
            catch (MediaException)
            {
                this.OnSessionErrorOccurred(new StreamingSessionErrorEventArgs(connectionPoint, StreamingSessionError.Unknown));
            }
        }

        private IFilterThread CreateFilterThread(ConnectionPoint connectionPoint, TimeSpan? timeOffset, IExtendedDataChannel dataChannel, Action receiverStopped)
        {
            // The live type is checked first; a point matching neither type falls through to the
            // failure at the end.
            LiveConnectionPoint liveConnectionPoint = connectionPoint as LiveConnectionPoint;

            if (liveConnectionPoint != null)
            {
                return this.filterThreadProvider.CreateLiveThread(
                    connectionPoint.MediaServerInformation,
                    liveConnectionPoint.LiveMediaConfiguration,
                    dataChannel,
                    receiverStopped,
                    liveConnectionPoint.UpdateDataRateAction,
                    liveConnectionPoint.VideoInfoAction);
            }
            
            PlaybackConnectionPoint playbackConnectionPoint = connectionPoint as PlaybackConnectionPoint;

            if (playbackConnectionPoint != null)
            {
                // The request position is an offset from the recording start: a RecordingStartTime
                // of 10:00:00 and a position of 90 s give a start of 10:01:30, and a null position
                // passes a null start.
                return this.filterThreadProvider.CreatePlaybackThread(
                    connectionPoint.MediaServerInformation,
                    playbackConnectionPoint.PlaybackConfiguration,
                    timeOffset != null
                        ? (DateTime?)(playbackConnectionPoint.PlaybackConfiguration.RecordingStartTime + timeOffset.GetValueOrDefault())
                        : null,
                    dataChannel,
                    receiverStopped,
                    playbackConnectionPoint.VideoInfoAction,
                    playbackConnectionPoint.FrameRateLimit,
                    playbackConnectionPoint.VideoFrameRate);
            }

            // Thrown, not just reported, because the method must return a thread or leave.
            throw Asserter.FailException("Invalid connection point: {0}", connectionPoint);
        }

        /// <summary>
        /// A failed write is only logged; the caller closes the channel.
        /// </summary>
        private static async Task DenyStreamingRequestAsync(IDataChannel dataChannel, StreamingRequest streamingRequest, CancellationToken ct)
        {
            Log.Warn("Streaming request denied. Connection point {0} does not exist.", streamingRequest.Identifier);
            HttpResponse response = new HttpResponse(404, "Not Found", HttpVersion.Version1_1);

            try
            {
                await dataChannel.WriteAsync(response.ToByteArray(), ct);
            }
            catch (DataStreamingException e)
            {
                Log.Warn("Could not send HTTP response: {0}", e);
            }

        }

        /// <summary>
        /// Only the server socket is released; registered connection points and open client
        /// channels are left as they are.
        /// </summary>
        private void DisposeManagedResources()
        {
            (this.serverSocket as IDisposable)
                ?.Dispose();
        }

        private void ThrowIfDisposed()
        {
            // Used by every public entry point except Dispose, so calls after disposal throw
            // instead of touching the released socket.
            if (this.isDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        private void ThrowIfNotStarted()
        {
            // Registration and endpoint queries need a listening socket; before Start they throw.
            if (!this.isStarted)
            {
                throw new InvalidOperationException("This instance has not been started.");
            }
        }
    }
}
