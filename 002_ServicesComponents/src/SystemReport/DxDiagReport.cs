/*
 * Runs the Windows dxdiag tool to write a text diagnostics report to a given path.
 * CreateReportAsync is the public entry point: it runs CreateDxDiagReportAsync on a background
 * task and turns the four caught failure types into a ".error" text file next to the requested
 * report instead of rethrowing them. The worker deletes any old report, makes sure the directory
 * exists, starts dxdiag and waits up to five minutes for it to exit, then polls once per second
 * for the output file. Failures inside the worker are raised as DxDiagReportException.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Services.Components.FileSystem;
using System.IO;
using System.Globalization;

#endregion

namespace Services.Components.SystemReport
{
    public class DxDiagReport : IDxDiagReport
    {
        /// <summary>
        /// Number of polling passes; with the 1000 ms delay below, the report gets up to 20 seconds
        /// to appear after dxdiag exits.
        /// </summary>
        private const int NumberOfSecondsToTryIfFileExists = 20;
        private readonly IFileSystemOperations fileSystemOperations;

        public DxDiagReport(IFileSystemOperations fileSystemOperations)
        {
            this.fileSystemOperations = fileSystemOperations;
        }

        public async Task CreateReportAsync(string outputFilePath, CancellationToken ct)
        {
            string errorMessage = null; string errorReportFilePath;
            try
            {
                Log.Info("Starting DxDiag report.");
                // The worker blocks in Process.WaitForExit, so it runs on a pool thread.
                // Cancellation exceptions are not caught here and reach the caller.
                await TaskEx.Run(() => CreateDxDiagReportAsync(outputFilePath, ct), ct);
                Log.Info("Creating DxDiag report done.");
                return;
            }
            catch (DxDiagReportException ex) { errorMessage = ex.Message; }
            catch (IOException ex) { errorMessage = ex.Message; }
            catch (UnauthorizedAccessException ex) { errorMessage = ex.Message; }
            catch (Win32Exception ex) { errorMessage = ex.Message; }

            Log.Error("Creating DxDiag report failed: {0}", errorMessage);
            // For example, "C:\reports\dx.txt" becomes "C:\reports\dx.error", which holds the
            // error message.
            errorReportFilePath = Path.ChangeExtension(outputFilePath, ".error");
            this.fileSystemOperations.CreateTextFile(errorReportFilePath, errorMessage);
        }

        private static readonly TimeSpan WaitForProcessTime = TimeSpan.FromMinutes(5);

        private async Task CreateDxDiagReportAsync(string outputFilePath, CancellationToken ct)
        {
            Parameter.RequiresNotNull(outputFilePath, "outputFilePath");
            ct.ThrowIfCancellationRequested();

            Log.Info("Creating DxDiag report: {0}", outputFilePath);
            // Removing the old report first means the File.Exists poll below can only succeed on a
            // file written by this run.
            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }

            var directory = Path.GetDirectoryName(outputFilePath);
            if (!this.fileSystemOperations.CreateDirectoryIfNotExists(directory))
            {
                Log.Error("Problems creating DxDiag report." +
                    "Could not create directory {0}", directory);
                throw new DxDiagReportException(
                    "Could not create directory " + directory);
            }
            
            // The output path is quoted so that a path containing spaces reaches dxdiag as one
            // argument.
            using (var process = Process.Start(
                "dxdiag", string.Format(CultureInfo.InvariantCulture, 
                "/whql:off /t \"{0}\"", outputFilePath)))
            {
                if (process == null)
                {
                    Log.Error("Problems creating DxDiag report. Could not start DxDiag process.");
                    throw new DxDiagReportException("Could not start DxDiag process.");
                }

                // This blocks for at most 300000 ms (five minutes). It returns false if dxdiag is
                // still running.
                var processSuccessfulClosed = process.WaitForExit(
                    (int)WaitForProcessTime.TotalMilliseconds);
                if (!processSuccessfulClosed)
                {
                    Log.Error("Problems creating DxDiag report. Gave up after {0}.", WaitForProcessTime);
                    throw new DxDiagReportException("DxDiag report timed out.");
                }

                process.Close();
            }

            // Each pass waits before checking, so even a file that is already there is found only
            // after one second. Cancelling ct ends the wait with an exception.
            for (int i = 0; i < NumberOfSecondsToTryIfFileExists; i++)
            {
                await TaskEx.Delay(1000, ct);
                if (File.Exists(outputFilePath))
                {
                    return;
                }
            }

            Log.Error("Problems creating DxDiag report. No output found.");
            throw new DxDiagReportException("Problems creating DxDiag report. No output found.");
        }
    }

    [Serializable]
    public class DxDiagReportException : Exception
    {
        public DxDiagReportException(string errorMessage) : base(errorMessage)
        {
        }
    }
}
