/*
 * Measures how long the thread pool takes to run work, to detect when it is starved or saturated,
 * and logs delays at rising severity. It uses two probes: a one-shot timer due after 1000 ms, and
 * a queued work item. Each probe has its own stopwatch, started when the probe is armed and
 * stopped by the probe's callback. A background loop wakes every 5 s and re-arms only a probe
 * whose stopwatch is not running, so at most one of each is in flight. Power suspend cancels the
 * loop and resets both probes, and resume starts a new loop. Dispose cancels, unsubscribes and
 * disposes the timer.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Microsoft.Win32;

namespace Services.Components.Diagnostics
{
    public class ThreadPoolMonitor : IThreadPoolMonitor
    {
        /// <summary>
        /// Due time of the timer probe in ms. The thresholds below are multiples of it, and the
        /// measured time includes this 1000 ms. For example, a callback after 7000 ms exceeds
        /// TimerTimeoutWarn (6000) but not TimerTimeoutError (16000).
        /// </summary>
        private const int TimerScheduledInterval = 1000;
        private const int TimerTimeoutDebug = 2*TimerScheduledInterval;
        private const int TimerTimeoutWarn = 6*TimerScheduledInterval;
        private const int TimerTimeoutError = 16*TimerScheduledInterval;
        private const int TimerTimeoutFatal = 31*TimerScheduledInterval;

        /// <summary>
        /// Limits in ms for how long a queued work item waits before it starts. For example, a 6000
        /// ms wait passes the 5000 ms Warn limit but not the 15000 ms Error limit.
        /// </summary>
        private const int ThreadPoolThreadTimeoutDebug = 1000;
        private const int ThreadPoolThreadTimeoutWarn = 5 * ThreadPoolThreadTimeoutDebug;
        private const int ThreadPoolThreadTimeoutError = 15*ThreadPoolThreadTimeoutDebug;
        private const int ThreadPoolThreadTimeoutFatal = 30*ThreadPoolThreadTimeoutDebug;

        /// <summary>
        /// Period of the loop, so a finished probe is re-armed within about 5 s.
        /// </summary>
        private static readonly TimeSpan MeasureInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Runs from arming the timer until TimerCallback. IsRunning therefore means a timer probe
        /// is still pending.
        /// </summary>
        private readonly Stopwatch timerStopWatch;
        private readonly Stopwatch threadPoolStopWatch;
        /// <summary>
        /// Replaced by each StartMeasuring. The callbacks read it so that probes finishing after
        /// cancellation are not logged.
        /// </summary>
        private CancellationTokenSource stopSource;
        private Timer timer;
        private bool disposed;


        public ThreadPoolMonitor()
        {
            // Created disarmed. MeasureLoopAsync later arms it as a one-shot, with no period.
            timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            timerStopWatch = new Stopwatch();
            threadPoolStopWatch = new Stopwatch();
        }

        public void Start()
        {
            // With a debugger attached nothing is measured and no power handler is added. Removing
            // that handler in Dispose then has no effect.
            if (Debugger.IsAttached)
            {
                return;
            }

            StartMeasuring();
            SystemEvents.PowerModeChanged += PowerModeChanged;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopSource != null)
                    {
                        // Cancelling wakes MeasureLoopAsync from Task.Delay and makes callbacks
                        // that are still pending skip logging.
                        stopSource.Cancel();
                    }
                    SystemEvents.PowerModeChanged -= PowerModeChanged;

                    if (timer != null)
                    {
                        timer.Dispose();
                        // Clearing the field is what stops PowerModeChanged from restarting
                        // measuring on a later resume.
                        timer = null;
                    }
                }
            }
            disposed = true;

        }

        private void StartMeasuring()
        {
            stopSource = new CancellationTokenSource();
            // The loop runs on the thread pool and is not awaited, so Start returns at once.
            Task.Run(() => MeasureLoopAsync(stopSource.Token)).FailOnFaulted();
        }

        private async Task MeasureLoopAsync(CancellationToken cancellationToken)
        {
            Log.Info("Started measuring.");
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // A timer still pending from an earlier pass is left alone, so its whole delay
                    // is measured rather than restarted.
                    if (!timerStopWatch.IsRunning)
                    {
                        timerStopWatch.Start();
                        timer.Change(TimerScheduledInterval, Timeout.Infinite);
                    }
                    if (!threadPoolStopWatch.IsRunning)
                    {
                        threadPoolStopWatch.Start();
                        ThreadPool.QueueUserWorkItem(ThreadPoolThreadCallback);
                    }
                    // Cancellation during this delay throws OperationCanceledException, which ends
                    // the loop through the catch below.
                    await Task.Delay(MeasureInterval, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Canceled measuring.");
            }
        }

        /// <summary>
        /// On suspend, probes stop so that time spent asleep is not logged as delay. On resume, a
        /// new loop with a new token starts.
        /// </summary>
        private void PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                Log.Info("PowerModeChanged - Suspend");
                stopSource.Cancel();
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                // Resetting clears IsRunning, so the loop started on resume arms both probes
                // again.
                timerStopWatch.Reset();
                threadPoolStopWatch.Reset();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                // timer is null only after Dispose, so a disposed monitor never restarts.
                if (timer != null)
                {
                    Log.Info("PowerModeChanged - Resume");
                    StartMeasuring();
                }
            }
        }

        private void TimerCallback(object obj)
        {
            if (timerStopWatch != null && stopSource.IsCancellationRequested == false)
            {
                timerStopWatch.Stop();
                var elapsed = timerStopWatch.ElapsedMilliseconds;
                timerStopWatch.Reset();
                // The timer stays disarmed until the loop re-arms it together with a freshly
                // started stopwatch.
                timer.Change(Timeout.Infinite, Timeout.Infinite);

                VerifyTimerInterval(elapsed);
            }
        }

        private void ThreadPoolThreadCallback(object obj)
        {
            if (threadPoolStopWatch != null && stopSource.IsCancellationRequested == false)
            {
                threadPoolStopWatch.Stop();
                var elapsed = threadPoolStopWatch.ElapsedMilliseconds;
                threadPoolStopWatch.Reset();

                VerifyThreadInterval(elapsed);
            }
        }

        /// <summary>
        /// Logs only the highest threshold exceeded; 2000 ms or less logs nothing. For example,
        /// 20000 ms is above 16000 and at most 31000, so it logs an Error. The 2000–6000 ms band
        /// also logs a warning.
        /// </summary>
        private static void VerifyTimerInterval(long elapsed)
        {
            if (elapsed > TimerTimeoutFatal)
            {
                Log.Fatal(MakeTimerLogString(elapsed));
            }
            else if (elapsed > TimerTimeoutError)
            {
                Log.Error(MakeTimerLogString(elapsed));
            }
            else if (elapsed > TimerTimeoutWarn)
            {
                Log.Warn(MakeTimerLogString(elapsed));
            }
            else if (elapsed > TimerTimeoutDebug)
            {
                Log.Warn(MakeTimerLogString(elapsed));
            }
        }

        /// <summary>
        /// Same banding for work-item waits, with bounds of 1000, 5000, 15000 and 30000 ms. A wait
        /// of 1000 ms or less is not logged.
        /// </summary>
        private static void VerifyThreadInterval(long elapsed)
        {
            if (elapsed > ThreadPoolThreadTimeoutFatal)
            {
                Log.Fatal(MakeThreadPoolThreadLogString(elapsed));
            }
            else if (elapsed > ThreadPoolThreadTimeoutError)
            {
                Log.Error(MakeThreadPoolThreadLogString(elapsed));
            }
            else if (elapsed > ThreadPoolThreadTimeoutWarn)
            {
                Log.Warn(MakeThreadPoolThreadLogString(elapsed));
            }
            else if (elapsed > ThreadPoolThreadTimeoutDebug)
            {
                Log.Warn(MakeThreadPoolThreadLogString(elapsed));
            }
        }

        private static string MakeThreadPoolThreadLogString(long time)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "Detected a queued thread in the thread pool had to wait {0} ms before it was executed.",
                time);
        }

        /// <summary>
        /// The message includes the 1000 ms due time, the measured time and the pool's current free
        /// thread counts.
        /// </summary>
        private static string MakeTimerLogString(long time)
        {
            return string.Format(CultureInfo.InvariantCulture,
                "Detected an timer that had scheduled time of {0} ms, was delayed and waited {1} ms. {2}",
                TimerScheduledInterval, time, MakeThreadLogString());
        }

        private static string MakeThreadLogString()
        {
            int availableWorkerThreads, availableAsyncIOThreads;
            // Reports how many more worker and I/O completion threads the pool can still run
            // before reaching its maximums.
            ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableAsyncIOThreads);

            return string.Format(CultureInfo.InvariantCulture,
                "Thread pool available threads: worker: {0}, async: {1}",
                availableWorkerThreads, availableAsyncIOThreads);
        }
    }
}
