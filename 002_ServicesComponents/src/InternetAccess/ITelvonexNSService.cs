namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.Cameras;

    /// <summary>
    ///     The camera's name service, by which the cloud's dynamic DNS learns where it is.
    /// </summary>
    public interface ITelvonexNSService
    {
        /// <summary>Registers the camera with its name service, with the root user when its own user is refused.</summary>
        Task EnableTelvonexNSAsync(Camera camera, CancellationToken ct = default(CancellationToken));

        /// <summary>Unregisters the camera, with the root user when its own user is refused.</summary>
        Task DisableTelvonexNSAsync(Camera camera, CancellationToken ct = default(CancellationToken));

        /// <summary>Gives whether the camera's name service is on.</summary>
        Task<bool> IsTelvonexNSEnabledAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken));
    }
}
