/*
 * Maps the outcome of a UDP receive task onto a new task. Success completes the new task, and a
 * canceled input cancels it. A disposed socket, or a socket error of Interrupted or Shutdown, also
 * counts as cancellation. Other socket errors become SsdpException, and any remaining exception is
 * logged and passed through unchanged.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Core.Components.SsdpDiscovery.Private;

namespace Core.Components.SsdpDiscovery.Private {
    internal class ExceptionConverter : IExceptionConverter {
        public Task ConvertUdpExceptionsAsync(Task input) {
            // The value of the generic source is only used as a signal, and the result set is
            // null. The TrySet calls do not throw if the task has already been completed.
            var tcs = new TaskCompletionSource<object>();

            input.Then(() => tcs.TrySetResult(null))
                .Canceled(() => tcs.TrySetCanceled())
                .Catch()
                .Exception<ObjectDisposedException>(ex => {
                    Log.Info("Socket was disposed, stop receiver.");
                    return tcs.TrySetCanceled();
                })
                .Catch()
                .Exception<SocketException>(ex => {
                    // These two error codes come from a socket closed to stop receiving, so they
                    // end the receiver quietly rather than failing the search.
                    if (ex.SocketErrorCode == SocketError.Interrupted || ex.SocketErrorCode == SocketError.Shutdown) {
                        Log.Info("Socket was closed, stop receiver.");
                        return tcs.TrySetCanceled();
                    }
                    return tcs.TrySetException(new SsdpException("Search failed", ex));
                })
                .Catch()
                .Exception<Exception>(ex => {
                    Log.Error("Unknown error occurred {0}", ex);
                    return tcs.TrySetException(ex);
                });

            return tcs.Task;
        }
    }
}
