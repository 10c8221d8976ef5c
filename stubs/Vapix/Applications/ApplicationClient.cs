// Stand-in for the camera API's application (ACAP) client (Telvonex.Vapix.Applications), over the
// simulated cameras' installed applications. A package is text: a line "APPNAME=<name>", then the
// application's initial configuration XML (optional; its root's Version attribute is the
// application's version).
namespace Telvonex.Vapix.Applications
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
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

    /// <summary>The state of an application in the second listing.</summary>
    public enum ApplicationStatus
    {
        NotInstalled,
        Running,
        Stopped,
        Stopping
    }

    /// <summary>
    ///     An installed application with its state and version, as newer cameras list them.
    /// </summary>
    public class CameraApplicationV2
    {
        public CameraApplicationV2(string name, ApplicationStatus status, string version)
        {
            this.Name = name;
            this.Status = status;
            this.Version = version;
        }

        public string Name { get; private set; }

        public ApplicationStatus Status { get; private set; }

        public string Version { get; private set; }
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

        /// <summary>Lists the installed applications with their state and version.</summary>
        Task<IEnumerable<CameraApplicationV2>> ListInstalledApplicationsV2Async(VapixDevice device, CancellationToken ct);

        /// <summary>Removes an installed application.</summary>
        Task<ApplicationControlResult> RemoveApplicationAsync(VapixDevice device, string name, CancellationToken ct);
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

        public Task<IEnumerable<CameraApplicationV2>> ListInstalledApplicationsV2Async(VapixDevice device, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    return camera.GetApplications().Select(a => new CameraApplicationV2(a.Name, a.IsRunning ? ApplicationStatus.Running : ApplicationStatus.Stopped, camera.GetApplicationVersion(a.Name))).ToList().AsEnumerable();
                },
                ct);
        }

        public Task<ApplicationControlResult> RemoveApplicationAsync(VapixDevice device, string name, CancellationToken ct)
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveApplication(name), ct);
        }
    }
}
