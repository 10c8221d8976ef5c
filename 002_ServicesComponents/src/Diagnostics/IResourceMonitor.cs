namespace Services.Components.Diagnostics
{
    using System;

    /// <summary>
    /// Logs the process's memory, handle and thread usage at the interval of
    /// <see cref="IDiagnosticsLoggingIntervalSetting"/>.
    /// </summary>
    public interface IResourceMonitor : IDisposable
    {
        /// <summary>
        /// Logs once now and then once per interval, until disposed.
        /// </summary>
        void Start();
    }
}
