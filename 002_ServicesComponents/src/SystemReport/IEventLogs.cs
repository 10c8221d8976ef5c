namespace Services.Components.SystemReport
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Backs up the Windows event logs.
    /// </summary>
    public interface IEventLogs
    {
        /// <summary>
        /// Backs up the application and system event logs as AppEvent.Evt and SysEvent.Evt in the
        /// folder; failures are logged, cancellation is thrown.
        /// </summary>
        /// <param name="backupPath">The folder, created when missing.</param>
        /// <param name="ct">Token for canceling the operation.</param>
        Task BackupEventLogsAsync(string backupPath, CancellationToken ct);
    }
}
