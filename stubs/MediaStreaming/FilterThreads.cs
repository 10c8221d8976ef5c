// Stand-in for the media streaming SDK's filter threads (Telvonex.MediaStreaming): the thread that
// runs a filter chain, fed by its RTSP client (see RtspClient.cs), and the runner that starts it.
namespace Telvonex.MediaStreaming
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.MediaStreaming.RtspClient;

    /// <summary>
    ///     A thread that runs one filter chain.
    /// </summary>
    public interface IFilterThread
    {
        string ThreadName { get; }

        ThreadPriority Priority { get; }

        /// <summary>Ends the stream at the next frame: the chain stops and the run ends normally.</summary>
        void Interrupt();

        /// <summary>Runs the chain on the calling thread until the stream ends, is interrupted or canceled.</summary>
        void Execute(CancellationToken ct);
    }

    /// <summary>
    ///     A filter thread whose source reads the bytes of a media server connection.
    /// </summary>
    public class ByteFilterThread : IFilterThread
    {
        private readonly ManualResetEvent interrupted = new ManualResetEvent(false);

        public ByteFilterThread(ThreadPriority priority, int bufferSize)
        {
            this.Priority = priority;
        }

        public string ThreadName { get; set; }

        public ThreadPriority Priority { get; private set; }

        internal HttpRtspClient Client { get; set; }

        public void Interrupt()
        {
            this.interrupted.Set();
        }

        public void Execute(CancellationToken ct)
        {
            if (this.Client == null)
            {
                throw new InvalidOperationException("The filter thread has no source.");
            }

            this.Client.Run(this.interrupted, ct);
        }
    }

    /// <summary>
    ///     Runs a filter thread.
    /// </summary>
    public interface IFilterChainRunner
    {
        /// <summary>Runs the chain on its own thread; the task ends with the stream, with its error or canceled.</summary>
        Task ExecuteAsync(CancellationToken ct);
    }

    public class FilterChainRunner : IFilterChainRunner
    {
        private readonly IFilterThread filterThread;

        public FilterChainRunner(IFilterThread filterThread)
        {
            this.filterThread = filterThread;
        }

        public Task ExecuteAsync(CancellationToken ct)
        {
            var done = new TaskCompletionSource<bool>();
            var thread = new Thread(
                () =>
                {
                    try
                    {
                        this.filterThread.Execute(ct);
                        done.SetResult(true);
                    }
                    catch (OperationCanceledException)
                    {
                        done.SetCanceled();
                    }
                    catch (ThreadAbortException)
                    {
                        // The program is ending; nobody waits for the stream any more.
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                })
            {
                IsBackground = true,
                Name = this.filterThread.ThreadName,
                Priority = this.filterThread.Priority
            };
            thread.Start();
            return done.Task;
        }
    }
}
