namespace Services.Components.SystemReport
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Writes a DxDiag text report.
    /// </summary>
    public interface IDxDiagReport
    {
        /// <summary>
        /// Runs dxdiag to write its report to <paramref name="outputFilePath"/>; when that fails,
        /// writes the reason to the same path with the extension ".error".
        /// </summary>
        /// <param name="outputFilePath">The report file.</param>
        /// <param name="ct">Token for canceling the operation.</param>
        Task CreateReportAsync(string outputFilePath, CancellationToken ct);
    }
}
