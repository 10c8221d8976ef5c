// Stand-in for the camera API's applications client (Telvonex.Vapix.Applications), over the simulated
// cameras. A package is text: lines "APPNAME=<name>" and "APPVERSION=<version>".
namespace Telvonex.Vapix.Applications
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     An application installed on a camera.
    /// </summary>
    public class CameraApplication
    {
        public CameraApplication(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Result of starting, stopping or removing an application.</summary>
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
    ///     Works with the applications installed on a camera.
    /// </summary>
    public interface IApplicationClient
    {
        /// <summary>Lists the installed applications.</summary>
        Task<IEnumerable<CameraApplication>> ListInstalledApplicationsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Lists the installed applications with their state and version.</summary>
        Task<IEnumerable<CameraApplicationV2>> ListInstalledApplicationsV2Async(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Installs the package, replacing an installed application of the same name.</summary>
        Task<ApplicationUploadResult> UploadApplicationAsync(VapixDevice device, Stream package, CancellationToken ct = default(CancellationToken));

        Task<ApplicationControlResult> StartApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken));

        Task<ApplicationControlResult> StopApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken));

        Task<ApplicationControlResult> RemoveApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The applications client over the simulated cameras.
    /// </summary>
    public class ApplicationClient : IApplicationClient
    {
        public Task<IEnumerable<CameraApplication>> ListInstalledApplicationsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).GetApplicationNames().Select(name => new CameraApplication(name)).ToList().AsEnumerable(), ct);
        }

        public Task<IEnumerable<CameraApplicationV2>> ListInstalledApplicationsV2Async(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    return camera.GetApplicationNames().Select(name => new CameraApplicationV2(name, camera.IsApplicationRunning(name) ? ApplicationStatus.Running : ApplicationStatus.Stopped, camera.GetApplicationVersion(name))).ToList().AsEnumerable();
                },
                ct);
        }

        public Task<ApplicationUploadResult> UploadApplicationAsync(VapixDevice device, Stream package, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(device);
                    var lines = new StreamReader(package).ReadToEnd().Split('\n').Select(line => line.Trim().Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);
                    if (!lines.ContainsKey("APPNAME") || !lines.ContainsKey("APPVERSION"))
                    {
                        return ApplicationUploadResult.InvalidPackage;
                    }

                    camera.InstallApplication(lines["APPNAME"], lines["APPVERSION"]);
                    return ApplicationUploadResult.Success;
                },
                ct);
        }

        public Task<ApplicationControlResult> StartApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RunApplication(name, true), ct);
        }

        public Task<ApplicationControlResult> StopApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RunApplication(name, false), ct);
        }

        public Task<ApplicationControlResult> RemoveApplicationAsync(VapixDevice device, string name, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveApplication(name), ct);
        }
    }
}
