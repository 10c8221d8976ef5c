/*
 * Asks a camera over VAPIX for the remote access one-time-setup parameter and turns the answer
 * into a yes/no. A missing value counts as not installed, exactly "1" counts as configured, and
 * any other value counts as not configured. A VapixException also gives false, so callers never
 * see that exception.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Param;
using Parameters = Telvonex.Vapix.Parameters;
using JetBrains.Annotations;
using Services.Components.Cameras;

namespace Services.Components.RemoteAccess.Acap.Private
{
    internal class AcapConfigurationCheckService : IAcapConfigurationCheckService
    {
        private readonly IParamClient paramClient;

        public AcapConfigurationCheckService(IParamClient paramClient)
        {
            this.paramClient = paramClient;
        }

        public async Task<bool> IsAcapConfiguredAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            var configuredProperty = Parameters.RemoteAccess.OneTimeSetup;
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            var properties = new string[] {configuredProperty};

            try
            {
                NameValueCollection result = await paramClient.GetParametersAsync(device, properties, ct);
                var valueString = result[configuredProperty];
                // A null from the indexer means the reply held no entry for the parameter, and
                // this is logged as the ACAP not being installed.
                if (valueString is null)
                {
                    Log.Info($"Remote Access ACAP is not installed on {camera}.");
                    return false;
                }

                // This is an exact, case-sensitive string compare, so values such as " 1" or
                // "true" fall through to the warning below.
                if (valueString.Equals("1"))
                {
                    Log.Info($"Remote Access ACAP is succesfully configured on {camera}.");
                    return true;
                }

                Log.Warn($"Remote Access ACAP is not configured on {camera}.");
                return false;
            }
            catch (VapixException vapixException)
            {
                Log.Warn($"Failed to recieve whether remote access is configured from: {camera}. {vapixException}");
                return false;
            }
        }
    }
}
