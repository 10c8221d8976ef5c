namespace Services.Components.SystemReport
{
    using System.Threading;
    using System.Threading.Tasks;

    using Cameras;

    /// <summary>
    /// Collects camera server reports.
    /// </summary>
    public interface ICameraServerReport
    {
        /// <summary>
        /// Writes the camera's server report to "model_name_serial.txt" in the directory, or, when
        /// the camera fails, an error file named after the cause ("NoContact_name_serial.txt").
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="outputBaseDirectory">The directory, created when missing.</param>
        /// <param name="ct">Token for canceling the operation.</param>
        Task CreateReportAsync(Camera camera, string outputBaseDirectory, CancellationToken ct);
    }
}
