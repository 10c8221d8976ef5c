namespace Services.Components.SystemReport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Applications;
    using Telvonex.Vapix.Maintenance;
    using Telvonex.Vapix.Param;

    using FileSystem;

    using Cameras;
    using Telvonex.Vapix.Parameters;

    /// <summary>
    /// The class for collecting camera server reports.
    /// </summary>
    public class CameraServerReport : ICameraServerReport
    {
        /// <summary>
        /// Client for TELVONEX server report.
        /// </summary>
        private readonly IServerReportClient serverReport;

        /// <summary>
        /// Operations for working with file system.
        /// </summary>
        private readonly IFileSystemOperations fileSystemOperations;

        /// <summary>
        /// Client for accessing the camera WEB-API for getting parameters.
        /// </summary>
        private readonly IParamClient paramClient;

        /// <summary>
        /// Client for interact with camera application API.
        /// </summary>
        private readonly IApplicationClient applicationClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraServerReport"/> class.
        /// </summary>
        /// <param name="serverReport">
        /// Instance of the <see cref="IServerReportClient"/> interface for invoking camera server report actions.
        /// </param>
        /// <param name="fileSystemOperations">
        /// Instance of <see cref="IFileSystemOperations"/> interface for invoking file system operations.
        /// </param>
        /// <param name="paramClient">Client for accessing the camera WEB-API for getting parameters.</param>
        /// <param name="applicationClient">Client for interact with camera application API.</param>
        public CameraServerReport(
            IServerReportClient serverReport,
            IFileSystemOperations fileSystemOperations,
            IParamClient paramClient,
            IApplicationClient applicationClient)
        {
            this.serverReport = serverReport;
            this.fileSystemOperations = fileSystemOperations;
            this.paramClient = paramClient;
            this.applicationClient = applicationClient;
        }

        /// <summary>
        /// Create a detailed server report of the camera.
        /// </summary>
        /// <param name="camera">
        /// Runtime object of the camera.
        /// </param>
        /// <param name="outputBaseDirectory">
        /// Output directory where the server report file will be saved.
        /// </param>
        /// <param name="ct">
        /// Token for canceling operation.
        /// </param>
        public async Task CreateReportAsync(Camera camera, string outputBaseDirectory, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);
            Parameter.RequiresNotNull(outputBaseDirectory);

            // If the output directory cannot be created the camera is skipped silently, with no
            // report file and no error file written.
            if (!this.fileSystemOperations.CreateDirectoryIfNotExists(outputBaseDirectory))
                return;

            // A new device object is built per call from the camera's address, port and
            // credentials, so nothing is shared between concurrent reports.
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            try
            {
                Log.Info("Camera report started. Camera {0}:{1}", camera.Address, camera.Port);
                // The model is fetched before the report so it can become the file name prefix; a
                // failure here skips the report request entirely and lands in the error handlers
                // below.
                var model = await this.GetModelNameAsync(device);
                var report = await this.serverReport.GenerateServerReportAsync(device, ct);
                // The report file is written before the installed applications are listed, so a
                // failure while listing applications still leaves the report on disk, plus an
                // error file for the same camera.
                this.CreateFile(camera, outputBaseDirectory, model, report);

                await this.LogInstalledCameraApplicationsAsync(device, ct);
                Log.Info("Camera report created. Camera: {0}:{1}", camera.Address, camera.Port);
            }
            catch (HttpTimeoutException error)
            {
                this.CreateErrorFile(outputBaseDirectory, camera, "Timeout", error);
            }
            catch (NoContactException error)
            {
                this.CreateErrorFile(outputBaseDirectory, camera, "NoContact", error);
            }
            catch (InvalidCredentialsException error)
            {
                this.CreateErrorFile(outputBaseDirectory, camera, "InvalidCredentials", error);
            }
            catch (VapixException error)
            {
                this.CreateErrorFile(outputBaseDirectory, camera, "CameraError", error);
            }
        }

        /// <summary>
        /// Get camera model name.
        /// </summary>
        /// <param name="device">
        /// The device from which to get the model name.
        /// </param>
        private async Task<string> GetModelNameAsync(VapixDevice device)
        {
            var parameters = new List<string> { Brand.ProdShortName };
            var result = await this.paramClient.GetParametersAsync(device, parameters);
            var model = result[Brand.ProdShortName];
            
            // A missing product short name gives an empty prefix, so the report file name starts
            // with an underscore, for example "_Lobby_ABC123.txt".
            if (model == null)
            {
                Log.Info("No model for camera: {0}:{1}", device.Address, device.Port);
                return string.Empty;
            }

            return model;
        }

        /// <summary>
        /// Invokes application client to get list of installed camera applications.
        /// </summary>
        /// <param name="device">Instance of the <see cref="VapixDevice"/> class.</param>
        /// <param name="ct">A cancellation token that can be used to cancel the long running task.</param>
        private async Task LogInstalledCameraApplicationsAsync(VapixDevice device, CancellationToken ct)
        {
            var listedApps = await this.applicationClient.ListInstalledApplicationsAsync(device, ct);
            Log.Info("Camera applications (ACAP) installed on device {0} are: {1}", device, ApplicationsToString(listedApps));
        }

        /// <summary>
        /// Convert list of <see cref="CameraApplication"/> to string.
        /// </summary>
        /// <param name="listedApps">The camera applications to list.</param>
        private static string ApplicationsToString(IEnumerable<CameraApplication> listedApps)
        {
            // An empty application list produces an empty string, so the log line still appears
            // with nothing after "are:".
            return string.Join(", ", listedApps.Select((CameraApplication application) => application.Name));
        }

        /// <summary>
        /// Create report file about a camera server report error.
        /// </summary>
        /// <param name="outputBaseDir">
        /// Output directory where the error file will be saved.
        /// </param>
        /// <param name="camera">
        /// Runtime object of the camera.
        /// </param>
        /// <param name="errorCause">
        /// The cause of the error.
        /// </param>
        /// <param name="e">
        /// The <see cref="VapixException"/>.
        /// </param>
        private void CreateErrorFile(string outputBaseDir, Camera camera, string errorCause, VapixException e)
        {
            Log.Warn("Failed to get camera server report, from camera: {0}:{1} {2}", camera.Address, camera.Port, errorCause);

            // The error cause is used as the file name prefix, so an error file sits next to
            // report files and is told apart only by names such as "Timeout_Lobby_ABC123.txt".
            this.CreateFile(camera, outputBaseDir, errorCause, e.ToString());
        }

        /// <summary>
        /// Create report file about camera server report.
        /// </summary>
        /// <param name="camera">
        /// Runtime object of the camera.
        /// </param>
        /// <param name="outputBaseDir">
        /// Directory where the file will be saved.
        /// </param>
        /// <param name="prefix">
        /// The prefix for the file name.
        /// </param>
        /// <param name="report">
        /// Report contents.
        /// </param>
        private void CreateFile(Camera camera, string outputBaseDir, string prefix, string report)
        {
            // File name layout is prefix_name_serial.txt; a model "P1435-LE", name "Lobby" and
            // serial "ABC123" give "P1435-LE_Lobby_ABC123.txt". A null name or serial is
            // concatenated as empty.
            var filename = prefix + "_" + camera.Name + "_" + camera.SerialNumber + ".txt";
            // Sanitising runs on the whole name, so separators inside the camera name are dropped
            // rather than creating subdirectories under the output directory.
            filename = RemoveInvalidCharacters(filename);
            // Two cameras with the same name, serial and prefix map to the same path; whether the
            // second write replaces the first depends on CreateTextFile.
            this.fileSystemOperations.CreateTextFile(Path.Combine(outputBaseDir, filename), report);
        }

        /// <summary>
        /// Remove invalid characters from a filename.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file.
        /// </param>
        private static string RemoveInvalidCharacters(string fileName)
        {
            var invalidFileNameChars = new List<char>(Path.GetInvalidFileNameChars());
            invalidFileNameChars.AddRange(Path.GetInvalidPathChars());
            // '=' is removed on top of the platform's invalid characters, so "a=b" becomes "ab" in
            // the file name.
            invalidFileNameChars.Add('=');

            // Each listed character is removed in turn; duplicates between the two platform lists
            // only cause a redundant pass.
            return invalidFileNameChars.Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }
    }
}
