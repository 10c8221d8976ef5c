using System;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace Services.Extensions
{
    /// <summary>
    /// Awaits stop early on cancellation without blocking until the underlying task finishes.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Wrap a task into another one completing as soon as the task is completing or the cancellation token gets cancelled.
        /// </summary>
        /// <remarks>
        /// This has an advantage over the original solution (http://stackoverflow.com/questions/4238345/asynchronously-wait-for-taskt-to-complete-with-timeout/4239517#4239517)
        /// since it doesn't risk blocking until a cancelled task would complete. Seems unlikely, but with Task.Wait(ct) you did get a timeout
        /// but not the blocked execution.
        /// </remarks>
        public static async Task<T> WithCancellationAsync<T>(this Task<T> task, CancellationToken ct)
        {
            return await task.WithCancellationAsync(_ => { }, ct);
        }

        public static async Task<T> WithCancellationAsync<T>(this Task<T> task, Action<Task> cleanup, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Registering the source as state avoids a closure; disposing the registration once
            // the wait ends keeps the token from holding the source alive.
            using (var reg = ct.Register(s => ((TaskCompletionSource<bool>) s).TrySetResult(true), tcs))
            {
                // Whichever finishes first wins; the cancellation task only ever completes with
                // true, so any other winner means the token fired.
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    // Cleanup gets the still-running task so the caller can observe or stop it;
                    // the wrapped task itself is never cancelled here.
                    cleanup(task);
                    throw new OperationCanceledException(ct);
                }
            }

            // Awaiting again rethrows the task's own exception or cancellation unchanged.
            return await task;
        }

        public static async Task WithCancellationAsync(this Task task, CancellationToken ct)
        {
            await task.WithCancellationAsync(t => { }, ct);
        }

        public static async Task WithCancellationAsync(this Task task, Action<Task> cleanup, CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (var reg = ct.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                // Same race as the generic overload, without a result value.
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    cleanup(task);
                    throw new OperationCanceledException(ct);
                }
            }

            await task;
        }
    }
}
