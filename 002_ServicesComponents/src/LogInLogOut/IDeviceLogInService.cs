namespace Services.Components.LogInLogOut
{
    using System.Threading;
    using System.Threading.Tasks;

    using DeviceConnection;

    /// <summary>
    /// Interface for the service trying to log in with password.
    /// </summary>
    public interface IDeviceLogInService
    {
        /// <summary>
        /// Tries to login with the password provided.
        /// </summary>
        /// <param name="connectionInfo">The local connection to try log in to.</param>
        /// <param name="password">The password to use.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task giving <see cref="DeviceLogInResult"/>.</returns>
        Task<DeviceLogInResult> TryLogInAsync(DeviceConnectionInfo connectionInfo, string password, CancellationToken ct);

        /// <summary>
        /// Tries to login with the password provided.
        /// </summary>
        /// <param name="deviceConnection">The device to try login to. Holds host and optional secure connection.</param>
        /// <param name="password">The password to use.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>Task giving <see cref="DeviceLogInResult"/>.</returns>
        Task<DeviceLogInResult> TryRemoteLogInAsync(DeviceConnectionInfo deviceConnection, string password, CancellationToken ct);
    }
}
