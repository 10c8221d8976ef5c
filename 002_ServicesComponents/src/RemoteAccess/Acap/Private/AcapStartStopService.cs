/*
 * Starts and stops the device application named "RemoteAccess" and reports the outcome as an
 * AcapStatus. Both methods pass the device and cancellation token to the injected application
 * client and map its ApplicationControlResult to a status. Three device exception types are logged
 * as warnings and become statuses rather than being rethrown. Exceptions of any other type are not
 * caught here.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Applications;

    internal class AcapStartStopService : IAcapStartStopService
    {
        /// <summary>
        /// The only state, shared by both methods; calls carry everything else.
        /// </summary>
        private readonly IApplicationClient applicationClient;

        public AcapStartStopService(IApplicationClient applicationClient)
        {
            this.applicationClient = applicationClient;
        }

        public async Task<AcapStatus> StartAsync(VapixDevice device, CancellationToken ct)
        {
            try
            {
                var result = await this.applicationClient.StartApplicationAsync(device, "RemoteAccess", ct);

                switch (result)
                {
                    case ApplicationControlResult.Success:
                        return AcapStatus.Running;
                    // Treating AlreadyRunning like Success makes repeated start calls report
                    // Running.
                    case ApplicationControlResult.AlreadyRunning:
                        return AcapStatus.Running;
                    // Any other result, including values added to the enum later, reports
                    // NotRunning rather than Error.
                    default:
                        return AcapStatus.NotRunning;
                }
            }
            catch (NoContactException e)
            {
                // Unreachable devices get their own status, so callers can tell connectivity
                // problems apart from rejected credentials.
                Log.Warn("Could not contact device. Failed to start the Remote Access ACAP: {0}", e);
                return AcapStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Failed to start the Remote Access ACAP: {0}", e);
                return AcapStatus.InvalidCredentials;
            }
            catch (VapixProtocolException e)
            {
                Log.Warn("Failed to start the Remote Access ACAP: {0}", e);
                // Protocol failures collapse into the generic Error status.
                return AcapStatus.Error;
            }
        }

        public async Task<AcapStatus> StopAsync(VapixDevice device, CancellationToken ct)
        {
            try
            {
                var result = await this.applicationClient.StopApplicationAsync(device, "RemoteAccess", ct);

                switch (result)
                {
                    case ApplicationControlResult.Success:
                        return AcapStatus.Stopped;
                    // Unlike start, only Success counts here; every other stop result becomes
                    // NotRunning, never Stopped.
                    default:
                        return AcapStatus.NotRunning;
                }
            }
            catch (NoContactException e)
            {
                Log.Warn("Could not contact device. Failed to stop the Remote Access ACAP: {0}", e);
                return AcapStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Failed to stop the Remote Access ACAP: {0}", e);
                return AcapStatus.InvalidCredentials;
            }
            catch (VapixProtocolException e)
            {
                Log.Warn("Failed to stop the Remote Access ACAP: {0}", e);
                return AcapStatus.Error;
            }
        }
    }
}
