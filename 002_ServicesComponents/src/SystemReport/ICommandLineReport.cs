namespace Services.Components.SystemReport
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs an external command and saves its standard output as a text file.
    /// </summary>
    public interface ICommandLineReport
    {
        /// <summary>
        /// Runs the command and writes its output to <paramref name="outputFilePath"/>; when it
        /// cannot be run, writes the reason to the same path with the extension ".error".
        /// </summary>
        /// <param name="reportName">The report's name, for the log.</param>
        /// <param name="command">The program to run.</param>
        /// <param name="arguments">Its arguments.</param>
        /// <param name="outputFilePath">The report file.</param>
        /// <param name="ct">Token for canceling the operation.</param>
        Task CreateReportAsync(string reportName, string command, string arguments, string outputFilePath, CancellationToken ct);
    }
}
