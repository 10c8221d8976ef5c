using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Parameters = Telvonex.Vapix.Parameters;
using Services.Components.Cameras;
using Services.Components.DeviceConnection;
using Services.Components.UserAccess;

namespace Services.Components.LogInLogOut.Private
{
    /// <summary>
    /// The Authentication Controller for the Log In View. Provides methods to verify the provided credentials.
    /// </summary>
    internal class CredentialsVerifier : ICredentialsVerifier
    {
        #region Private fields

        private readonly IParamClient paramClient;
        private readonly IAdminUserNameSetting adminUserName;
        private readonly IOperatorUserNameSetting operatorUserName;
        private readonly IViewerUserNameSetting viewerUserName;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialsVerifier"/> class.
        /// </summary>
        public CredentialsVerifier(IParamClient paramClient, IAdminUserNameSetting adminUserName, IOperatorUserNameSetting operatorUserName, IViewerUserNameSetting viewerUserName)
        {
            this.paramClient = paramClient;
            this.adminUserName = adminUserName;
            this.operatorUserName = operatorUserName;
            this.viewerUserName = viewerUserName;
        }

        /// <summary>
        /// Checks if the supplied password is valid for the admin user.
        /// </summary>
        /// <param name="deviceConnectionInfo">Device context to use.</param>
        /// <param name="password">User supplied password.</param>
        /// <param name="ct">The cancellation token.</param>
        public Task<bool> IsAdminPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(deviceConnectionInfo, "deviceConnectionInfo");
            Log.Debug("Checking admin password for {0}", deviceConnectionInfo.SerialNumber);

            return CheckAccessAsync(deviceConnectionInfo, adminUserName.Value, password, ct);
        }

        /// <summary>
        /// Checks if the supplied password is valid for the operator user.
        /// </summary>
        /// <param name="deviceConnectionInfo">Device context to use.</param>
        /// <param name="password">User supplied password.</param>
        /// <param name="ct">The cancellation token.</param>
        public Task<bool> IsOperatorPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(deviceConnectionInfo, "deviceConnectionInfo");
            Log.Debug("Checking operator password for {0}", deviceConnectionInfo.SerialNumber);

            return CheckAccessAsync(deviceConnectionInfo, operatorUserName.Value, password, ct);
        }

        /// <summary>
        /// Checks if the supplied password is valid for the viewer user.
        /// </summary>
        /// <param name="deviceConnectionInfo">Device context to use.</param>
        /// <param name="password">User supplied password.</param>
        /// <param name="ct">The cancellation token.</param>
        //
        // Because of play: it's enough to check that login credentials are successful
        // to consider them as successful and accepted.
        // There are devices in the field which will return a "403 Forbidden" for
        // any operation/command/page if viewer user is trying to request it, hence
        // we can't rely on being returned a result.
        //
        public async Task<bool> IsViewerPasswordAsync(DeviceConnectionInfo deviceConnectionInfo, string password, CancellationToken ct)
        {
            Parameter.RequiresNotNull(deviceConnectionInfo, "deviceConnectionInfo");
            Log.Debug("Checking viewer password for {0}", deviceConnectionInfo.SerialNumber);

            //
            // If we cannot get an unambiguous response that the serial number, and
            // thus the device, is the same we assume we're connecting to the wrong
            // device, e.g. the camera has been factory default it or for any reason
            // no longer has the serial number associated with the known credentials.
            // *Until we get additional feedback, we assume this will mean a need
            // to start over with entering a new password and move to the main view
            // without knowing what had happened*
            //
            var viewerDevice = CreateVapixDevice(deviceConnectionInfo, viewerUserName.Value, password);

            try
            {
                var serial = await TryLogInAsync(viewerDevice, ct);
                // A successful parameter read proves the credentials work; the serial comparison
                // then proves it is the same camera. Both must hold to return true.
                if (deviceConnectionInfo.SerialNumber == serial)
                {
                    return true;
                }

                Log.Info("Serial numbers do not match. Found: {0}, Expected: {1}", serial, deviceConnectionInfo.SerialNumber);
                // A login that succeeds against a different serial number is treated as the wrong
                // device, not as a failed password, so the caller can tell the two cases apart.
                throw new WrongDeviceException("Serial numbers do not match");
            }
            catch (InvalidCredentialsException e)
            {
                // The camera reports its serial even when rejecting the credentials. If it
                // matches, the password is simply wrong; if not, the device identity is uncertain
                // and UnknownDeviceException is raised instead of returning false.
                if (deviceConnectionInfo.SerialNumber == e.SerialNumber)
                {
                    Log.Info("Invalid credentials for viewer user {0}.", e.SerialNumber);
                    return false;
                }
                //
                // Failed to login but found unexpected serial number
                //
                Log.Info("Serial numbers do not match. Found: {0}, Expected: {1}", e.SerialNumber, deviceConnectionInfo.SerialNumber);
                throw new UnknownDeviceException("Might be the wrong device.", e);
            }
        }

        /// <summary>
        /// Checks if the supplied password is valid for the user with the specified name.
        /// </summary>
        /// <param name="userName">Name of the camera-based user performing a log-in.</param>
        /// <param name="password">User supplied password.</param>
        /// <param name="ct">The cancellation token.</param>
        //
        // Because of play: it's enough to check that login credentials are successful
        // to consider them as successful and accepted.
        // There are devices in the field which will return a "403 Forbidden" for
        // any operation/command/page if viewer user is trying to request it, hence
        // we can't rely on being returned a result.
        //
        private async Task<bool> CheckAccessAsync(DeviceConnectionInfo deviceConnectionInfo, string userName, string password, CancellationToken ct)
        {
            //
            // If we cannot get an unambiguous response that the serial number, and
            // thus the device, is the same we assume we're connecting to the wrong
            // device, e.g. the camera has been factory default it or for any reason
            // no longer has the serial number associated with the known credentials.
            // *Until we get additional feedback, we assume this will mean a need
            // to start over with entering a new password and move to the main view
            // without knowing what had happened*
            //
            var device = CreateVapixDevice(deviceConnectionInfo, userName, password);

            try
            {
                // Unlike the viewer path, an InvalidCredentialsException here yields false
                // whatever serial it carries, so admin and operator checks never raise
                // UnknownDeviceException.
                var serial = await TryLogInAsync(device, ct);
                if (deviceConnectionInfo.SerialNumber == serial)
                {
                    return true;
                }
                
                // WrongDeviceException escapes to the caller; only InvalidCredentialsException is
                // turned into false. Other failures, such as no contact or cancellation, propagate
                // unchanged.
                throw new WrongDeviceException(string.Format("Serial numbers do not match Expected: {0}, Actual: {1}", deviceConnectionInfo.SerialNumber, serial));
            }
            catch (InvalidCredentialsException)
            {
                Log.Info("Invalid credentials for " + userName + " user");
            }

            return false;
        }

        private static VapixDevice CreateVapixDevice(DeviceConnectionInfo deviceConnectionInfo, string userName, string password)
        {
            var credentials = new NetworkCredential(userName, password);
            // The default VapixSecurityMode value is used for every check, so all roles are
            // verified over the same transport.
            return new VapixDevice(deviceConnectionInfo.Address, deviceConnectionInfo.Port, credentials, default(VapixSecurityMode));
        }

        /// <summary>
        /// Tries the log in, if a log in success we assume we have logged in with the correct user,
        /// i.e. a user with the correct privileges.
        /// </summary>
        private async Task<string> TryLogInAsync(VapixDevice device, CancellationToken ct)
        {
            Log.Debug("Try to log in by getting serial number: {0}", device.Address);
            // Reading the serial number doubles as the login probe: one request both authenticates
            // and identifies the device.
            var parameters = await paramClient.GetParametersAsync(device, new[] { Parameters.Properties.System.SerialNumber }, ct);
            return parameters[Parameters.Properties.System.SerialNumber];
        }
    }
}
