namespace Services.Components.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.Cameras;

    /// <summary>
    ///     The camera's NAT traversal, by which its router opens a port for it.
    /// </summary>
    public interface IGatewayService
    {
        Task EnableNATTraversalAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken));

        Task DisableNATTraversalAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gives whether the camera's NAT traversal is on.</summary>
        Task<bool> IsNATEnabledAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken));
    }
}
