/*
 * Wraps a stream so that reads, writes and copies go through one object that can also close,
 * dispose or expose the underlying stream. ReadAsync and WriteAsync each start the operation on
 * the inner stream and hand the resulting task to WithCancellationAsync along with the token and a
 * callback built from CleanupAsync. CopyToAsync is built on those two methods, so every chunk it
 * moves takes the same path.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;

    using Services.Extensions;

    #endregion

    internal class StreamWrapper : IStreamWrapper
    {
        #region Fields

        /// <summary>
        /// Set by the constructor and nulled by Dispose, so the other members must not be called
        /// after Dispose.
        /// </summary>
        private Stream innerStream;

        #endregion

        #region Constructors and Destructors

        public StreamWrapper(Stream stream)
        {
            this.innerStream = stream;
        }

        #endregion

        #region Public Methods and Operators

        public Task<int> ReadAsync(byte[] buffer, int offset, int length, CancellationToken ct)
        {
            // The callback receives the read task; CleanupAsync awaits it and disposes the inner
            // stream only if it completed without throwing.
            return this.innerStream.ReadAsync(buffer, offset, length, ct)
                .WithCancellationAsync(t => this.CleanupAsync(t).FailOnFaulted(), ct);
        }

        public Task WriteAsync(byte[] buffer, int offset, int length, CancellationToken ct)
        {
            return this.innerStream.WriteAsync(buffer, offset, length, ct)
                .WithCancellationAsync(t => this.CleanupAsync(t).FailOnFaulted(), ct);
        }

        public Stream GetInnerStream()
        {
            return this.innerStream;
        }

        public void Close()
        {
            this.innerStream.Close();
        }

        public async Task CopyToAsync(IStreamWrapper destination, int bufferSize, CancellationToken ct)
        {
            var buffer = new byte[bufferSize];

            int bytesRead;
            // A read returning 0 ends the loop, and only bytesRead bytes are written, so a short
            // read of 100 into a 4096-byte buffer writes exactly 100.
            while ((bytesRead = await this.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, ct).ConfigureAwait(false);
            }
        }

        #endregion

        #region Implemented Interfaces

        #region IDisposable

        public void Dispose()
        {
            // Nulling the field below makes a second Dispose call return here instead of disposing
            // again.
            if (this.innerStream == null)
            {
                return;
            }

            this.innerStream.Dispose();
            this.innerStream = null;
        }

        /// <summary>
        /// Cancellation, disposed-stream and socket errors are logged at debug level and swallowed,
        /// leaving the stream undisposed here; any other exception type faults the returned task.
        /// </summary>
        private async Task CleanupAsync(Task task)
        {
            try
            {
                await task;
                this.innerStream.Dispose();
            }
            catch (OperationCanceledException e)
            {
                Log.Debug(e);
            }
            catch (ObjectDisposedException e)
            {
                Log.Debug(e);
            }
            catch (SocketException e)
            {
                Log.Debug(e);
            }
        }

        #endregion

        #endregion
    }
}
