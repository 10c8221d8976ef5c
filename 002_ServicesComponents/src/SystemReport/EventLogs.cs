namespace Services.Components.SystemReport
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// The class for handling event logs.
    /// </summary>
    public class EventLogs : IEventLogs
    {
        /// <summary>
        /// File name for application event log.
        /// </summary>
        private const string AppEventFileName = "AppEvent.Evt";

        /// <summary>
        /// Key name for application event log.
        /// </summary>
        private const string AppEventKeyName = "Application";

        /// <summary>
        /// File name for system event log.
        /// </summary>
        private const string SysEventFileName = "SysEvent.Evt";

        /// <summary>
        /// Key name for system event log.
        /// </summary>
        private const string SystemEventKeyName = "System";

        /// <summary>
        /// Method for backing up event logs asynchronously.
        /// </summary>
        /// <param name="backupPath">
        /// Path to where log is saved.
        /// </param>
        /// <param name="ct">
        /// A token for cancel the operation.
        /// </param>
        public async Task BackupEventLogsAsync(string backupPath, CancellationToken ct)
        {
            try
            {
                // The native backup calls are blocking, so they run on a thread pool thread to
                // keep the caller's context free.
                Action backupAction = () => BackupEventLogs(backupPath, ct);
                // Cancellation surfaces as OperationCanceledException, which is not caught here
                // and reaches the caller.
                await Task.Run(backupAction, ct);
                Log.Info("Creating event log done.");
            }
            catch (InvalidOperationException e)
            {
                Log.Error("Backing up event logs failed: {0}", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Error("Backing up event logs failed: {0}", e);
            }
            catch (IOException e)
            {
                Log.Error("Backing up event logs failed: {0}", e);
            }
        }

        /// <summary>
        /// Method for backing up event logs synchronously.
        /// </summary>
        /// <param name="backupPath">
        /// Path to where log is saved.
        /// </param>
        /// <param name="ct">
        /// A token for cancel the operation.
        /// </param>
        private static void BackupEventLogs(string backupPath, CancellationToken ct)
        {
            Parameter.RequiresNotNull(backupPath, "backupPath");
            ct.ThrowIfCancellationRequested();
            Log.Info("Backing up event logs: {0}", backupPath);

            if (backupPath != null && !Directory.Exists(backupPath))
            {
                // CreateDirectory also creates missing parent directories.
                Directory.CreateDirectory(backupPath);
            }

            // The application log is backed up before the system log; if it fails with an
            // exception, the system log is not attempted.
            BackupEventLog(AppEventKeyName, AppEventFileName, backupPath, ct);
            BackupEventLog(SystemEventKeyName, SysEventFileName, backupPath, ct);
        }

        /// <summary>
        /// Method for backing up an event log.
        /// </summary>
        /// <param name="eventLogKeyName">
        /// key name for the event log.
        /// </param>
        /// <param name="outputFileName">
        /// Output file name for the event log.
        /// </param>
        /// <param name="backupPath">
        /// Path to where log is saved.
        /// </param>
        /// <param name="ct">
        /// A token for cancel the operation.
        /// </param>
        private static void BackupEventLog(string eventLogKeyName, string outputFileName, string backupPath, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // A null server name opens the log on the local machine.
            var eventLogHandle = NativeMethods.OpenEventLog(null, eventLogKeyName);

            if (eventLogHandle != IntPtr.Zero)
            {
                // The native backup does not overwrite an existing file, so any previous backup
                // is removed first. The result of the backup call is not checked, so a failed
                // backup goes unreported here.
                File.Delete(Path.Combine(backupPath, outputFileName));
                NativeMethods.BackupEventLog(eventLogHandle, Path.Combine(backupPath, outputFileName));
                // The handle is closed only on this path; if the backup call throws, the handle is
                // not released.
                NativeMethods.CloseEventLog(eventLogHandle);
            }
            else
            {
                // IOException is one of the types the async wrapper logs and swallows, so a log
                // that cannot be opened ends the backup without failing the caller.
                throw new IOException("Unable to open event Log.");
            }
        }
    }
}
