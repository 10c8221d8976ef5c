// Stand-in for the camera API's name service client (Telvonex.Vapix.TelvonexNS), over the
// simulated cameras.
namespace Telvonex.Vapix.TelvonexNS
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix.Users;

    /// <summary>
    ///     Registers a camera with its name service, or unregisters it.
    /// </summary>
    public interface ITelvonexNSClient
    {
        /// <summary>Turns the camera's name service on; needs an administrator.</summary>
        Task RegisterAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));

        /// <summary>Turns the camera's name service off; needs an administrator.</summary>
        Task UnregisterAsync(VapixDevice device, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The name service client over the simulated cameras.
    /// </summary>
    public class TelvonexNSClient : ITelvonexNSClient
    {
        public Task RegisterAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => Administer(device).SetNameService(true), ct);
        }

        public Task UnregisterAsync(VapixDevice device, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => Administer(device).SetNameService(false), ct);
        }

        private static SimulatedCamera Administer(VapixDevice device)
        {
            var camera = SimulatedCameras.Find(device);
            if (camera.Authenticate(device.Credentials).Group != UserGroup.Admin)
            {
                throw new InvalidCredentialsException(camera.SerialNumber, "Administrator needed");
            }

            return camera;
        }
    }
}
