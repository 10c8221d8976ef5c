namespace Services.Components.Diagnostics
{
    using System;

    /// <summary>
    /// Logs when timers or thread pool work items start late.
    /// </summary>
    public interface IThreadPoolMonitor : IDisposable
    {
        /// <summary>
        /// Starts measuring every 5 s, until disposed; does nothing under a debugger.
        /// </summary>
        void Start();
    }
}
