using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.TelvonexNS;
using Telvonex.Vapix.Param;
using Telvonex.Vapix.Parameters.Network;
using Services.Components.Cameras;

namespace Services.Components.InternetAccess.Private
{
    /// <summary>
    /// Switches a camera's TelvonexNS registration and reads its Enabled parameter. Register and
    /// unregister first try the camera's stored credentials, then repeat once with the default
    /// administrator name and the same password.
    /// </summary>
    internal class TelvonexNSService : ITelvonexNSService
    {
        private const string Yes = "yes";
        private const string No = "no";

        private readonly ITelvonexNSClient telvonexNSClient;

        private readonly IParamClient paramClient;

        public TelvonexNSService(ITelvonexNSClient telvonexNSClient, IParamClient paramClient)
        {
            this.telvonexNSClient = telvonexNSClient;
            this.paramClient = paramClient;
        }

        public async Task EnableTelvonexNSAsync(Camera camera, CancellationToken ct = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera);

            Log.Info("Enable TelvonexNS in: {0}", camera);
            var telvonexDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

            try
            {
                // A VapixException here is logged and triggers the fallback below; any other
                // exception propagates. On success the Enabled parameter is written with the same
                // account, and the method returns.
                await telvonexNSClient.RegisterAsync(telvonexDevice, ct);
                await paramClient.SetParametersAsync(telvonexDevice, CreateTelvonexNsRequest(true), CancellationToken.None);
                return;
            }
            catch (VapixException e)
            {
                Log.Info("Error when trying to enable TelvonexNS in {0}. {1}", camera, e.Message);
            }

            Log.Info("Enable TelvonexNS with root user in: {0}", camera);
            // Only the user name changes; the password is still the camera's own. If this call
            // also fails, its exception propagates and the Enabled parameter is not written.
            telvonexDevice = new VapixDevice(camera.Address, camera.Port, new NetworkCredential(DefaultCredentials.TelvonexUserName, camera.Credentials.Password));
            await telvonexNSClient.RegisterAsync(telvonexDevice, ct);

            Log.Info("Enabled TelvonexNS in: {0}", camera);

            Log.Info("Set TelvonexNS Enabled Yes in: {0}", camera);
            // This write uses the account that registered, and ignores ct, so cancelling does not
            // stop it.
            await paramClient.SetParametersAsync(telvonexDevice, CreateTelvonexNsRequest(true), CancellationToken.None);
        }

        public async Task DisableTelvonexNSAsync(Camera camera, CancellationToken ct = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera);

            Log.Info("Disable TelvonexNS in: {0}", camera);
            var telvonexDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            // Set when the first unregister throws a VapixException, so the fallback attempt runs
            // only after that failure.
            var exception = false;

            try
            {
                await telvonexNSClient.UnregisterAsync(telvonexDevice, ct);

                Log.Info("Set TelvonexNS Enabled No in: {0}", camera);
            }
            catch (VapixException e)
            {
                exception = true;
                Log.Info("Error when trying to disable TelvonexNS in {0}. {1}", camera, e.Message);
            }

            if (exception)
            {
                Log.Info("Disable TelvonexNS with root user in: {0}", camera);
                telvonexDevice = new VapixDevice(camera.Address, camera.Port, new NetworkCredential(DefaultCredentials.TelvonexUserName, camera.Credentials.Password));
                await telvonexNSClient.UnregisterAsync(telvonexDevice, ct);

                Log.Info("Disabled TelvonexNS in: {0}", camera);
            }

            Log.Info("Set TelvonexNS Enabled No in: {0}", camera);
            // This write runs on both the direct and fallback paths, with the account that
            // unregistered, and it ignores ct.
            await paramClient.SetParametersAsync(telvonexDevice, CreateTelvonexNsRequest(false), CancellationToken.None);
        }

        public Task<bool> IsTelvonexNSEnabledAsync(Camera camera, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera);

            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            // True only when the value is exactly "yes"; any other value, including "no", gives
            // false.
            return paramClient.GetParametersAsync(device, new List<string> { Telvonex.Vapix.Parameters.Network.TelvonexNS.Enabled }, cancellationToken)
                              .Then(parameters => parameters[Telvonex.Vapix.Parameters.Network.TelvonexNS.Enabled] == Yes);
        }

        private static NameValueCollection CreateTelvonexNsRequest(bool isEnabled)
        {
            return new NameValueCollection
                   {
                       { Telvonex.Vapix.Parameters.Network.TelvonexNS.Enabled, isEnabled ? Yes : No }
                   };
        }
    }
}
