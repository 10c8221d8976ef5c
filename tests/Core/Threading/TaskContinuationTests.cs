/*
 * Checks the continuation helpers of TaskBuilder and the task extensions on tasks that have
 * already succeeded, faulted or been canceled. Each test blocks on Result or Wait, so a failed
 * task surfaces as an AggregateException whose InnerException carries the exception the helper let
 * through.
 */
namespace Tests.Core.Threading
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    using Telvonex.Core.Threading;

    using Xunit;

    /// <summary>
    ///     The continuation rules the services rest on: Then runs on success only, Catch handles only
    ///     its kind of exception (a cancellation counts as OperationCanceledException), Canceled and
    ///     Finally.
    /// </summary>
    public class TaskContinuationTests
    {
        [Fact]
        public void ThenRunsOnSuccessAndPassesAFaultOrCancellationThrough()
        {
            // 21 doubled by the Then selector gives 42, and the selector runs only because the
            // source succeeded.
            Assert.Equal(42, TaskBuilder.FromResult(21).Then(value => value * 2).Result);

            var ran = false;
            // Then on a faulted task must not run its action, and the IOException must reach the
            // waiter as the sole inner exception.
            var faulted = TaskBuilder.FromException<int>(new IOException("lost")).Then(value => { ran = true; });
            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => faulted.Wait()).InnerException);
            // ContinueWith runs whatever the outcome, so it can report whether the Then task ended
            // canceled rather than faulted.
            Assert.True(TaskBuilder.FromIsCanceled().Then(() => { ran = true; }).ContinueWith(t => t.IsCanceled).Result);
            // ran stays false only if neither Then action ran, which covers both the fault and the
            // cancellation.
            Assert.False(ran);
        }

        [Fact]
        public void CatchHandlesOnlyItsKindOfException()
        {
            var handled = TaskBuilder.FromException<int>(new IOException("lost")).Catch().Exception<IOException>(e => -1);
            Assert.Equal(-1, handled.Result);

            // An InvalidOperationException does not match the IOException handler, so it passes
            // through to the waiter.
            var passed = TaskBuilder.FromException<int>(new InvalidOperationException()).Catch().Exception<IOException>(e => -1);
            Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => passed.Wait()).InnerException);

            // A canceled source counts as an OperationCanceledException, so this handler takes it
            // and Wait returns without throwing.
            var canceled = TaskBuilder.FromIsCanceled().Catch().Exception<OperationCanceledException>(e => { });
            canceled.Wait();

            // ExceptionAndThrow lets the handler throw, so the waiter sees the TimeoutException
            // and not the IOException it wraps.
            var wrapped = TaskBuilder.FromIsCompleted().Then(() => { throw new IOException(); })
                .Catch().ExceptionAndThrow<IOException>(e => { throw new TimeoutException("wrapped", e); });
            Assert.IsType<TimeoutException>(Assert.Throws<AggregateException>(() => wrapped.Wait()).InnerException);
        }

        [Fact]
        public void CanceledAndFinallyRunOnTheirOutcome()
        {
            Assert.Equal(7, TaskBuilder.FromIsCanceled<int>().Canceled(() => 7).Result);

            var finallyRan = false;
            // Finally runs its action even though the source faulted, while the returned task
            // still faults.
            var faulted = TaskBuilder.FromException<int>(new IOException()).Finally(() => finallyRan = true);
            Assert.Throws<AggregateException>(() => faulted.Wait());
            Assert.True(finallyRan);

            var source = new TaskCompletionSource<int>();
            // TrySetOutcome copies the outcome of a finished task onto the source, here the result
            // 5.
            source.TrySetOutcome(TaskBuilder.FromResult(5));
            Assert.Equal(5, source.Task.Result);
        }
    }
}
