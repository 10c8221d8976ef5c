// Stand-in for the camera API's application (ACAP) client (Telvonex.Vapix.Applications), over the
// simulated cameras' installed applications. A package is text: a line "APPNAME=<name>", then the
// application's initial configuration XML (optional).
namespace Telvonex.Vapix.Applications
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>Result of starting or stopping an application.</summary>
    public enum ApplicationControlResult
    {
        Success,
        AlreadyRunning,
        NotRunning,
        NotFound
    }

    /// <summary>Result of uploading a package.</summary>
    public enum ApplicationUploadResult
    {
        Success,
        InvalidPackage
    }

    /// <summary>Why an application call failed.</summary>
    public enum ApplicationErrorType
    {
        None,
        NotFound,
        WrongPassword
    }

    /// <summary>
    ///     An installed application.
    /// </summary>
    public class CameraApplication
    {
        public CameraApplication(string name, bool isRunning)
        {
            this.Name = name;
            this.IsRunning = isRunning;
        }

        public string Name { get; private set; }

        public bool IsRunning { get; private set; }
    }

    /// <summary>
    ///     Result of an application configuration call.
    /// </summary>
    public class ApplicationResult
    {
        public ApplicationResult(ApplicationErrorType errorType, string errorMessage = null)
        {
            this.ErrorType = errorType;
            this.ErrorMessage = errorMessage;
        }

        public bool IsSuccess
        {
            get { return this.ErrorType == ApplicationErrorType.None; }
        }

        public ApplicationErrorType ErrorType { get; private set; }

        public string ErrorMessage { get; private set; }
    }

    /// <summary>
    ///     Installs, starts, stops and configures a camera's applications.
    /// </summary>
    public interface IApplicationClient
    {
        /// <summary>Lists the installed applications.</summary>
        Task<IEnumerable<CameraApplication>> ListInstalledApplicationsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Installs the package.</summary>
        Task<ApplicationUploadResult> UploadApplicationAsync(VapixDevice device, Stream package, CancellationToken ct);

        /// <summary>Starts an installed application.</summary>
        Task<ApplicationControlResult> StartApplicationAsync(VapixDevice device, string name, CancellationToken ct);

        /// <summary>Stops a running application.</summary>
        Task<ApplicationControlResult> StopApplicationAsync(VapixDevice device, string name, CancellationToken ct);

        /// <summary>Gives an application's configuration.</summary>
        Task<XDocument> GetApplicationConfigurationAsync(VapixDevice device, string name, CancellationToken ct);

        /// <summary>Replaces an application's configuration; only an administrator may.</summary>
        Task<ApplicationResult> SetApplicationConfigurationAsync(VapixDevice device, string name, XDocument configuration, CancellationToken ct);
    }

    /// <summary>
    ///     The application client over the simulated cameras.
    /// </summary>
    public class ApplicationClient : IApplicationClient
    {
        public Task<IEnumerable<CameraApplication>> ListInstalledApplicationsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetApplications(), ct);
        }

        public Task<ApplicationUploadResult> UploadApplicationAsync(VapixDevice device, Stream package, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    var text = new StreamReader(package).ReadToEnd();
                    var firstLine = text.Split('\n')[0].Trim();
                    if (!firstLine.StartsWith("APPNAME=") || firstLine.Length == "APPNAME=".Length)
                    {
                        return ApplicationUploadResult.InvalidPackage;
                    }

                    var configuration = text.Substring(text.IndexOf('\n') < 0 ? text.Length : text.IndexOf('\n')).Trim();
                    camera.InstallApplication(firstLine.Substring("APPNAME=".Length), configuration.Length == 0 ? new XDocument(new XElement("Configuration")) : XDocument.Parse(configuration));
                    return ApplicationUploadResult.Success;
                },
                ct);
        }

        public Task<ApplicationControlResult> StartApplicationAsync(VapixDevice device, string name, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RunApplication(name, true), ct);
        }

        public Task<ApplicationControlResult> StopApplicationAsync(VapixDevice device, string name, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RunApplication(name, false), ct);
        }

        public Task<XDocument> GetApplicationConfigurationAsync(VapixDevice device, string name, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetApplicationConfiguration(name), ct);
        }

        public Task<ApplicationResult> SetApplicationConfigurationAsync(VapixDevice device, string name, XDocument configuration, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    if (camera.Authenticate(device.Credentials).Group != Users.UserGroup.Admin)
                    {
                        return new ApplicationResult(ApplicationErrorType.WrongPassword, "Not an administrator");
                    }

                    return camera.SetApplicationConfiguration(name, configuration)
                        ? new ApplicationResult(ApplicationErrorType.None)
                        : new ApplicationResult(ApplicationErrorType.NotFound, "No application " + name);
                },
                ct);
        }
    }
}
