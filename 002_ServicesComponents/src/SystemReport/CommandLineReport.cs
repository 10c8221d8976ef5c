/*
 * Runs a command-line program and saves its standard output as a text report. CreateReportAsync
 * moves the blocking work onto the thread pool. It catches security, access, I/O and Win32
 * exceptions, logs them and writes the message to a companion ".error" file. Any other exception,
 * cancellation included, propagates to the caller. The private worker clears any old report, makes
 * sure the directory exists, runs the process and writes the captured text.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Services.Components.FileSystem;
using Telvonex.Core.Logging;

namespace Services.Components.SystemReport
{
    public class CommandLineReport : ICommandLineReport
    {
        private readonly IFileSystemOperations fileSystemOperations;

        public CommandLineReport(IFileSystemOperations fileSystemOperations)
        {
            this.fileSystemOperations = fileSystemOperations;
        }

        public async Task CreateReportAsync(string reportName, string command, string arguments, string outputFilePath, CancellationToken ct)
        {
            Log.Info("Starting report {0}", reportName);

            try
            {
                // Passing ct to Task.Run also cancels the work if it has not started yet.
                await Task.Run(() => CreateReport(reportName, command, arguments, outputFilePath, ct), ct);
                Log.Info("Creating report done.");
            }
            catch (Exception ex)
            {
                string errorMessage;
                if(ex is SecurityException)
                {
                    errorMessage = ex.Message;
                }
                else if(ex is UnauthorizedAccessException)
                {
                    errorMessage = ex.Message;
                }
                else if (ex is IOException)
                {
                    errorMessage = ex.Message;
                }
                else if (ex is Win32Exception)
                {
                    errorMessage = ex.Message;
                }
                else
                {
                    // A bare throw rethrows the exception and keeps its original stack trace.
                    throw;
                }
                Log.Error("Creating report {0} failed: {1}", reportName, errorMessage);
                // The error file sits beside the report; for example, logs\net.txt becomes
                // logs\net.error.
                var errorFile = Path.ChangeExtension(outputFilePath, ".error");
                fileSystemOperations.CreateTextFile(errorFile, errorMessage);
            }
        }

        /// <summary>
        /// The process runs without a shell or window. ReadToEnd returns once the program closes
        /// its standard output, and standard error is not captured.
        /// </summary>
        private static string CreateReport(string command, string arguments)
        {
            var startInfo = new ProcessStartInfo(command, arguments);
            startInfo.UseShellExecute = false;
            startInfo.ErrorDialog = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;

            var process = System.Diagnostics.Process.Start(startInfo);
            using (StreamReader reader = process.StandardOutput)
            {
                return reader.ReadToEnd();
            }
        }

        private void CreateReport(string reportName, string command, string arguments, string outputFilePath, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(outputFilePath, nameof(outputFilePath));
            // Cancellation is checked only before starting and after the output is read; a running
            // process is not stopped by ct.
            ct.ThrowIfCancellationRequested();

            Log.Info("Creating {0}: {1}", reportName, outputFilePath);
            if (File.Exists(outputFilePath))
            {
                // Deleting first means that if a later step fails, no earlier report is left
                // looking current.
                File.Delete(outputFilePath);
            }

            string directory = Path.GetDirectoryName(outputFilePath);

            if (!fileSystemOperations.CreateDirectoryIfNotExists(directory))
            {
                Log.Error("Problems creating {0}. Could not create directory {1}.", reportName, directory);
                // This path returns normally, so the caller logs success and no ".error" file is
                // written.
                return;
            }

            var report = CreateReport(command, arguments);
            ct.ThrowIfCancellationRequested();

            fileSystemOperations.CreateTextFile(outputFilePath, report);
        }
    }
}
