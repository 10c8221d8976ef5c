/*
 * Writes the process's memory, handle and thread figures to the log, once at Start and then every
 * configured interval. The timer is one-shot and the callback re-arms it after logging. That way
 * runs never overlap, and each interval counts from the end of the previous log. syncRoot guards
 * the timer field against Dispose and power events. Those events stop the timer on suspend and
 * re-arm it on resume. Dispose undoes what Start set up.
 */
namespace Services.Components.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Microsoft.Win32;

    public class ResourceMonitor : IResourceMonitor
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// The interval is passed to Timer.Change, so it is read as milliseconds; it is read once,
        /// at construction.
        /// </summary>
        private readonly int diagnosticsLogInterval;
        private Timer timer;
        private bool disposed;

        public ResourceMonitor(IDiagnosticsLoggingIntervalSetting logIntervalSetting)
        {
            this.diagnosticsLogInterval = logIntervalSetting.Value;
        }

        public void Start()
        {
            Log.Info("Resource monitor started");
            // A dueTime of 0 logs immediately. An infinite period makes the timer fire only once
            // until Change re-arms it.
            this.timer = new Timer(this.TimerCallback, state: null, dueTime: 0, period: Timeout.Infinite);
            SystemEvents.PowerModeChanged += this.PowerModeChanged;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    lock (this.syncRoot)
                    {
                        if (this.timer != null)
                        {
                            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
                            // The timer is nulled inside the lock so that a callback or power
                            // event still running sees null and does not re-arm a disposed timer.
                            this.timer.Dispose();
                            this.timer = null;
                        }
                    }

                    // SystemEvents.PowerModeChanged is a static event. Without this, the static
                    // event keeps a reference to this instance and keeps calling its handler after
                    // disposal.
                    SystemEvents.PowerModeChanged -= this.PowerModeChanged;
                }
            }

            // The flag is set on both the Dispose and the finalizer path, so later calls do
            // nothing.
            this.disposed = true;
        }

        private void TimerCallback(object obj)
        {
            // Logging runs outside the lock, so a slow Process query does not hold up Dispose or
            // power handling.
            LogResourceUsage();
            lock (this.syncRoot)
            {
                // Null means the monitor was disposed while this callback ran; skipping the re-arm
                // lets it stop.
                if (this.timer != null)
                {
                    this.timer.Change(this.diagnosticsLogInterval, Timeout.Infinite);
                }
            }
        }

        private void PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Suspend and Resume change the timer; other power modes are ignored.
            if (e.Mode == PowerModes.Suspend)
            {
                Log.Info("PowerModeChanged - Suspend");
                lock (this.syncRoot)
                {
                    if (this.timer != null)
                    {
                        this.timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
            else if (e.Mode == PowerModes.Resume)
            {
                Log.Info("PowerModeChanged - Resume");
                lock (this.syncRoot)
                {
                    if (this.timer != null)
                    {
                        // On resume the next log comes after a full interval, not at once.
                        this.timer.Change(this.diagnosticsLogInterval, Timeout.Infinite);
                    }
                }
            }
        }

        private static void LogResourceUsage()
        {
            LogMemoryUsage();
            LogThreadAndHandleUsage();
        }

        private static void LogMemoryUsage()
        {
            var thisProcess = Process.GetCurrentProcess();
            Log.Info(
                "Total .NET memory: {0},\tPrivateMemorySize: {1},\tWorkingSet: {2}",
                DataSizeToString.FromBytes(GC.GetTotalMemory(false)),
                DataSizeToString.FromBytes(thisProcess.PrivateMemorySize64),
                DataSizeToString.FromBytes(thisProcess.WorkingSet64));
        }

        private static void LogThreadAndHandleUsage()
        {
            var thisProcess = Process.GetCurrentProcess();
            Log.Info(
                "Handle count: {0}, threads: {1}, LongRunningThreads current: {2} peak: {3}",
                thisProcess.HandleCount,
                thisProcess.Threads.Count,
                LongRunningTask.ThreadCount,
                LongRunningTask.PeakThreadCount);

            ThreadPool.GetAvailableThreads(out var workerThreads, out var completionPortThreads);
            Log.Info("Thread pool available threads: worker: {0}, async: {1}", workerThreads, completionPortThreads);
        }
    }
}
