namespace Services.Components.RemoteAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.Cameras;
    using Services.Components.RemoteAccess.Acap;

    /// <summary>
    ///     Tells and turns off a camera's UPnP (its name service and NAT traversal).
    /// </summary>
    public interface IUpnpService
    {
        /// <summary>True when both the name service and NAT traversal are on; false when the camera fails.</summary>
        Task<bool> IsUpnpEnabledAsync(Camera camera, CancellationToken ct);

        /// <summary>True when the camera is reached at the external address or host name its cloud site gives it.</summary>
        Task<bool> IsCameraUpnpConnectedAsync(Camera camera, CancellationToken ct);

        /// <summary>Turns off the name service and NAT traversal, then syncs the current site; false on failure.</summary>
        Task<bool> DisableUpnpAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Upgrades the add-on on a site's cameras once per client version.
    /// </summary>
    public interface IRemoteAccessUpgradeService
    {
        /// <summary>Upgrades each camera's add-on and marks the site when all are up to date.</summary>
        Task<RemoteAccessUpgradeResult> UpgradeRemoteAccessAcapAsync(IEnumerable<Camera> cameras, CancellationToken ct);
    }
}
