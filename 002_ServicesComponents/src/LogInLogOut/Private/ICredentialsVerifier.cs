namespace Services.Components.LogInLogOut.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using DeviceConnection;

    /// <summary>
    /// Interface for the service communicating with camera to verify if password is valid.
    /// </summary>
    internal interface ICredentialsVerifier
    {
        /// <summary>
        /// Test if the password given is for user account on camera.
        /// </summary>
        /// <param name="deviceConnectionInfo">The camera.</param>
        /// <param name="password">The password.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if user account for camera has password given, false otherwise.</returns>
        Task<bool> IsAdminPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct);

        /// <summary>
        /// Test if the password given is for operator account on camera.
        /// </summary>
        /// <param name="deviceConnectionInfo">The camera.</param>
        /// <param name="password">The password.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if operator account for camera has password given, false otherwise.</returns>
        Task<bool> IsOperatorPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct);

        /// <summary>
        /// Test if the password given is for viewer account on camera.
        /// </summary>
        /// <param name="deviceConnectionInfo">The camera.</param>
        /// <param name="password">The password.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>True if viewer account for camera has password given, false otherwise.</returns>
        Task<bool> IsViewerPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct);
    }
}
