namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;

    using Services.Components.Cameras;

    /// <summary>
    ///     Turns a camera's internet access on and off and checks it; each step is told to the
    ///     observers of <see cref="IInternetCameraStatusService" />.
    /// </summary>
    public interface IInternetAccessConfigurationService
    {
        /// <summary>Reads the camera's NAT traversal and name service and tells the state.</summary>
        Task StartCameraEnabledCheckAsync(Camera camera, CancellationToken ct);

        /// <summary>
        ///     Turns on the camera's name service and NAT traversal and registers it with the
        ///     dynamic DNS; a failure is retried once, then rolled back.
        /// </summary>
        Task EnableInternetCameraAccessAsync(Camera camera, TokenCredentials credentials, CancellationToken ct, bool retry = true);

        /// <summary>Turns off the camera's name service and NAT traversal; a failure is retried once.</summary>
        Task DisableInternetCameraAccessAsync(Camera camera, CancellationToken ct, bool retry = true);
    }
}
