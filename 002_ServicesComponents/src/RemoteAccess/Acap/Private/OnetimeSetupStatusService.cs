/*
 * Reads the one-time-setup parameter from a camera through the parameter client and treats the
 * value "0" as the signal. One method checks it once. The other polls until it sees "0", the
 * provider's timeout expires or the caller cancels, and it reports failure as false instead of
 * throwing.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;

    using Services.Components.Cameras;
    using Services.Components.RemoteAccess.Acap.Private.Net;

    internal class OnetimeSetupStatusService : IOnetimeSetupStatusService
    {
        private readonly IParamClient paramClient;

        private readonly ISetupReadyTimeoutProvider setupReadyTimeoutProvider;

        /// <summary>
        /// Parameter name used both to request the value and to look it up in the result.
        /// </summary>
        private readonly string oneTimeSetupParameter = Telvonex.Vapix.Parameters.RemoteAccess.OneTimeSetup;

        public OnetimeSetupStatusService(IParamClient paramClient, ISetupReadyTimeoutProvider setupReadyTimeoutProvider)
        {
            this.paramClient = paramClient;
            this.setupReadyTimeoutProvider = setupReadyTimeoutProvider;
        }

        public async Task<bool> IsAcapWaitingToBeConfiguredAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            VapixDevice requestDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            string[] requestParameters = { this.oneTimeSetupParameter };
            var queryResultParameters = await this.paramClient
                                                  .GetParametersAsync(requestDevice, requestParameters, ct)
                                                  .ConfigureAwait(false);

            var oneTimeSetupParameterValue = queryResultParameters[this.oneTimeSetupParameter];
            // A missing (null) value or any value other than "0" gives false.
            return oneTimeSetupParameterValue != null && oneTimeSetupParameterValue.Equals("0");
        }

        public async Task<bool> IsAcapReadyForOneTimeSetupAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            var requestDevice = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            var requestParameters = new[] { this.oneTimeSetupParameter };

            // The linked token fires on either the provider's timeout or the caller's token, and
            // both sources are disposed when the method leaves. With a 30-second timeout and a
            // 2-second polling interval, the loop makes at most about 15 queries.
            using (var timeoutSource = new CancellationTokenSource(this.setupReadyTimeoutProvider.Timeout))
            using (var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, ct))
            {
                while (!linkedSource.IsCancellationRequested)
                {
                    try
                    {
                        if (await
                            this.IsAcapReadyForOneTimeSetupAsync(requestDevice, requestParameters, linkedSource.Token)
                                .ConfigureAwait(false))
                        {
                            return true;
                        }
                    }
                    catch (VapixException ex)
                    {
                        Log.Warn("Failed to recieve whether one time setup is ready to be configured: {0}. {1}", camera, ex);
                        return false;
                    }
                    catch (OperationCanceledException ex)
                    {
                        Log.Warn(
                            "Failed to get the one time setup parameter, timeout exceeded or operation canceled when getting parameter from: {0}. {1}",
                            camera,
                            ex);
                        return false;
                    }
                }
            }

            // Reached when cancellation is signalled between polls without an exception being
            // raised.
            return false;
        }

        private async Task<bool> IsAcapReadyForOneTimeSetupAsync(VapixDevice device, IList<string> requestParameters, CancellationToken ct)
        {
            // The delay comes before the query, so even the first check waits one polling
            // interval.
            await Task.Delay(this.setupReadyTimeoutProvider.PollingInterval, ct).ConfigureAwait(false);
            var queryResultParameters = await this.paramClient
                .GetParametersAsync(device, requestParameters, ct)
                .ConfigureAwait(false);

            var oneTimeSetupParameterValue = queryResultParameters[this.oneTimeSetupParameter];
            return oneTimeSetupParameterValue != null && oneTimeSetupParameterValue.Equals("0");
        }
    }
}
