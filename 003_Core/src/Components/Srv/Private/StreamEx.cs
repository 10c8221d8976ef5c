/*
 * Gives streams cancellable reads and writes on top of the Begin/End pattern, which takes no token
 * of its own. Cancelling closes the stream to break off the pending call, and the errors that
 * closing causes are rethrown as TaskCanceledException. ReadDataAsync calls the private read
 * helper in a loop until the requested count is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Core.Components.Srv.Private
{
  internal static class StreamEx
  {
    internal static async Task WriteAsyncEx(this System.IO.Stream stream, byte[] buffer, int offset, int count,
      CancellationToken ct)
    {
      if (ct.IsCancellationRequested)
        await Telvonex.Core.Threading.TaskBuilder.FromIsCanceled();

      // The registration is disposed once the call ends, so a later cancel leaves the stream open;
      // a stream cancelled mid-call is closed and can't be reused.
      using (ct.Register(stream.Close))
        try
        {
          await Task.Factory.FromAsync(stream.BeginWrite, stream.EndWrite, buffer, offset, count, null);
        }
        catch (System.IO.IOException)
        {
          // An IOException counts as cancellation only if the token fired; otherwise it is
          // rethrown unchanged.
          if (ct.IsCancellationRequested)
            throw new TaskCanceledException();

          throw;
        }
        catch (ObjectDisposedException)
        {
          throw new TaskCanceledException();
        }
        catch (InvalidOperationException)
        {
          throw new TaskCanceledException();
        }
    }

    internal static async Task<IEnumerable<byte>> ReadDataAsync(this System.IO.Stream stream, int numberBytes,
      CancellationToken ct)
    {
      var buffer = new byte[numberBytes];

      var read = 0;
      do
      {
        ct.ThrowIfCancellationRequested();

        // For 10 bytes where the first read returns 4, the next call asks for 6 at offset 4.
        var count = await stream.ReadAsyncEx(buffer, read, buffer.Length - read, ct);
        if (count == 0)
          throw new System.IO.EndOfStreamException("Unexpected end of stream.");

        read += count;
      } while (read < buffer.Length);

      return buffer.AsEnumerable();
    }


    private static async Task<int> ReadAsyncEx(this System.IO.Stream stream, byte[] buffer, int offset, int count,
      CancellationToken ct)
    {
      if (ct.IsCancellationRequested)
        return await Telvonex.Core.Threading.TaskBuilder.FromIsCanceled<int>();

      using (ct.Register(stream.Close))
        try
        {
          return await Task<int>.Factory.FromAsync(stream.BeginRead, stream.EndRead, buffer, offset, count, null);
        }
        catch (System.IO.IOException)
        {
          if (ct.IsCancellationRequested)
            throw new TaskCanceledException();

          throw;
        }
        catch (ObjectDisposedException)
        {
          throw new TaskCanceledException();
        }
        catch (InvalidOperationException)
        {
          throw new TaskCanceledException();
        }
    }
  }
}
