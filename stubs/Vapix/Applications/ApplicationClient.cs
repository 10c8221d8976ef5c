// Stand-in for the camera API's applications client (Telvonex.Vapix.Applications), over the simulated
// cameras.
namespace Telvonex.Vapix.Applications
{
    using System.Collections.Generic;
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

    /// <summary>
    ///     Works with the applications installed on a camera.
    /// </summary>
    public interface IApplicationClient
    {
        /// <summary>Lists the installed applications.</summary>
        Task<IEnumerable<CameraApplication>> ListInstalledApplicationsAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));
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
    }
}
