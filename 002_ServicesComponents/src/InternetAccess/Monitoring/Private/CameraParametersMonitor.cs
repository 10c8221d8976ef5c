/*
 * Polls one camera's parameters in a loop and exposes the latest outcome as CurrentValue. Each
 * pass reads the alternate port and two NAT traversal parameters with the camera's address, port
 * and credentials, then replaces CurrentValue with the result and a state. When the read fails,
 * the parameters are empty and the state names the kind of failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters.Network.UPnP;
using Services.Components.Cameras;

namespace Services.Components.InternetAccess.Monitoring.Private
{
    internal class CameraParametersMonitor : ICameraParametersMonitor
    {
        private readonly IParamClient paramClient;

        private readonly Camera camera;

        private readonly IList<string> requestParameters = new List<string>
        {
            global::Telvonex.Vapix.Parameters.System.AlternateBoaPort,
            NATTraversal.Active,
            NATTraversal.ExternalIPAddress
        };

        public CameraParametersMonitor(IParamClient paramClient, Camera camera)
        {
            Parameter.RequiresNotNull(camera);

            this.paramClient = paramClient;
            this.camera = camera;
            // Until the first poll finishes, readers see Verifying with no parameters.
            CurrentValue = new CameraParametersMonitorData(SiteCameraState.Verifying, new NameValueCollection());
        }

        public CameraParametersMonitorData CurrentValue { get; private set; }

        public async Task StartMonitorAsync(TimeSpan monitorDelay, CancellationToken token)
        {
            // Only OperationCanceledException is caught, so any other exception from a poll ends
            // the loop and faults the returned task.
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await RetrieveCameraParametersAsync(token);

                    // The delay observes the token, so cancelling during the wait throws
                    // OperationCanceledException, which the empty catch turns into a normal
                    // return.
                    await TaskEx.Delay(TimeSpan.FromMilliseconds(monitorDelay.TotalMilliseconds), token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task RetrieveCameraParametersAsync(CancellationToken token)
        {
            var telvonexDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            try
            {
                NameValueCollection parameters = await paramClient.GetParametersAsync(telvonexDevice, requestParameters, token);

                // A successful read keeps the Verifying state and carries the returned parameters.
                SetCameraMonitorStatus(parameters, SiteCameraState.Verifying);
            }
            catch (NoContactException)
            {
                SetCameraMonitorStatus(new NameValueCollection(), SiteCameraState.NoContact);
            }
            catch (InvalidCredentialsException)
            {
                SetCameraMonitorStatus(new NameValueCollection(), SiteCameraState.InvalidCredentials);
            }
            catch (VapixException)
            {
                SetCameraMonitorStatus(new NameValueCollection(), SiteCameraState.CameraError);
            }
        }

        private void SetCameraMonitorStatus(NameValueCollection parameters, SiteCameraState state)
        {
            // A new object replaces the old one, so a reader always gets a state and its
            // parameters from the same poll.
            CurrentValue = new CameraParametersMonitorData(state, parameters);
        }
    }
}
