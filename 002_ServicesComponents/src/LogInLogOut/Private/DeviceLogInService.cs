/*
 * Checks a password against a camera with up to three calls to the credentials verifier and turns
 * the first match into an Ok result. The remote variant converts the connection first and then
 * runs the same checks.
 */
namespace Services.Components.LogInLogOut.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;

    using Services.Components.DeviceConnection;
    using Services.Components.UserAccess;

    /// <summary>
    ///     Tries the password as the administrator's, then the operator's, then the viewer's, and
    ///     gives the level of the first that fits. A camera that does not answer gives NoContact;
    ///     a wrong or unknown device and cancellation reach the caller as exceptions.
    /// </summary>
    internal class DeviceLogInService : IDeviceLogInService
    {
        #region Dependencies

        private readonly ICredentialsVerifier credentialsVerifier;
        private readonly IConnectionInfoConverter connectionInfoConverter;

        #endregion

        public DeviceLogInService(ICredentialsVerifier credentialsVerifier, IConnectionInfoConverter connectionInfoConverter)
        {
            Parameter.RequiresNotNull(credentialsVerifier, "credentialsVerifier");
            Parameter.RequiresNotNull(connectionInfoConverter, "connectionInfoConverter");
            this.credentialsVerifier = credentialsVerifier;
            this.connectionInfoConverter = connectionInfoConverter;
        }

        public async Task<DeviceLogInResult> TryLogInAsync(DeviceConnectionInfo connectionInfo, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(connectionInfo, "connectionInfo");
            Log.Info("Log in to {0} at {1}:{2}", connectionInfo.SerialNumber, connectionInfo.Address, connectionInfo.Port);
            try
            {
                // The order runs from the highest level down. A password that several levels
                // accept gives the highest of them, and each later check runs only when the
                // earlier ones failed.
                if (await this.credentialsVerifier.IsAdminPasswordAsync(connectionInfo, password, ct))
                {
                    return new DeviceLogInResult(connectionInfo, LogInResultForDevice.Ok, UserAccessLevel.Administrator);
                }

                if (await this.credentialsVerifier.IsOperatorPasswordAsync(connectionInfo, password, ct))
                {
                    return new DeviceLogInResult(connectionInfo, LogInResultForDevice.Ok, UserAccessLevel.Operator);
                }

                if (await this.credentialsVerifier.IsViewerPasswordAsync(connectionInfo, password, ct))
                {
                    return new DeviceLogInResult(connectionInfo, LogInResultForDevice.Ok, UserAccessLevel.Viewer);
                }

                // Reached only when all three checks answered without a match. The level stays at
                // its default, None.
                return new DeviceLogInResult(connectionInfo, LogInResultForDevice.InvalidCredentials);
            }
            catch (VapixException e)
            {
                // A VapixException from any of the three checks gives NoContact, even when an
                // earlier check has already reached the camera.
                Log.Info("No contact with {0}: {1}", connectionInfo.SerialNumber, e.Message);
                return new DeviceLogInResult(connectionInfo, LogInResultForDevice.NoContact);
            }
        }

        /// <summary>
        /// The result carries the converted remote connection, not the one passed in, so callers
        /// see the connection that was actually used. The password is passed on unchecked, and null
        /// is not rejected here.
        /// </summary>
        public Task<DeviceLogInResult> TryRemoteLogInAsync(DeviceConnectionInfo deviceConnection, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(deviceConnection, "deviceConnection");
            return this.TryLogInAsync(this.connectionInfoConverter.ConvertToRemote(deviceConnection), password, ct);
        }
    }
}
