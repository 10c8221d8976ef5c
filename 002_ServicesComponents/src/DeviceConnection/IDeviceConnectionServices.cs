namespace Services.Components.DeviceConnection
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.DependencyInjection;

    using Services.Components.Cameras;

    /// <summary>
    ///     The connections a log-in tries, one or more per camera.
    /// </summary>
    public interface IDeviceConnectionService
    {
        /// <summary>Gives the saved cameras' connections, plus the internet site's when signed in to the cloud.</summary>
        IEnumerable<AsyncDeviceConnection> GetConnections(CancellationToken ct);
    }

    /// <summary>
    ///     Probes whether the expected camera answers at a connection.
    /// </summary>
    public interface IDeviceConnectivityService
    {
        /// <summary>Probes with the short timeout.</summary>
        Task<bool> TryContactDeviceAsync(DeviceConnectionInfo deviceConnectionInfo, NetworkCredential credentials, CancellationToken ct);

        /// <summary>Probes with the long timeout.</summary>
        Task<bool> CheckConnectivityAsync(DeviceConnectionInfo deviceConnectionInfo, NetworkCredential credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The connection each camera was last reached on.
    /// </summary>
    [SingleInstance]
    public interface IConnectionInfoService
    {
        /// <summary>Keeps the connections, the last one per serial number winning.</summary>
        void UpdateConnectionInfo(IEnumerable<DeviceConnectionInfo> deviceConnections);

        /// <summary>Gives the camera's connection, or null.</summary>
        ConnectionInfo GetConnectionInfo(string serialNumber);
    }

    /// <summary>
    ///     Turns a camera's connection into its remote access connection.
    /// </summary>
    public interface IConnectionInfoConverter
    {
        /// <summary>Gives "SERIAL.hash.domain" on port 80 for the same serial number.</summary>
        DeviceConnectionInfo ConvertToRemote(DeviceConnectionInfo connectionInfo);
    }
}
