/*
 * Works out the state of the Remote Access add-on on one camera and reports it as an AcapStatus.
 * GetStatusAsync first asks the characteristics lookup whether the camera supports the add-on at
 * all. It then uses one of two probes: listing the installed applications where the camera can
 * list them, or a start-and-stop probe on older firmware. The raw application status is then
 * mapped, and a running add-on is further checked against the one-time setup service. Certain
 * camera communication failures that escape these steps are turned into status values rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Applications;
using Services.Components.Cameras;

namespace Services.Components.RemoteAccess.Acap.Private
{
    internal class AcapStatusService: IAcapStatusService
    {
        /// <summary>
        /// The application client serves both probes: listing on newer firmware and the start call
        /// on older firmware, while stopping goes through the separate start/stop service.
        /// </summary>
        private readonly IApplicationClient applicationClient;
        private readonly IAcapCharacteristicsLookup acapCharacteristicsLookup;
        private readonly IOnetimeSetupStatusService onetimeSetupStatusService;
        private readonly IAcapStartStopService acapStartStopService;

        public AcapStatusService(IApplicationClient applicationClient, IAcapCharacteristicsLookup acapCharacteristicsLookup, IOnetimeSetupStatusService onetimeSetupStatusService, IAcapStartStopService acapStartStopService)
        {
            this.applicationClient = applicationClient;
            this.acapCharacteristicsLookup = acapCharacteristicsLookup;
            this.onetimeSetupStatusService = onetimeSetupStatusService;
            this.acapStartStopService = acapStartStopService;
        }

        public async Task<AcapStatus> GetStatusAsync(Camera camera, CancellationToken ct)
        {
            // Exceptions from the lookup, the older-firmware stop call and the setup service can
            // reach these handlers. Listing and start failures do not, since the probes map those
            // to NotInstalled themselves.
            try
            {
                // The same characteristics also decide which probe GetApplicationStatusAsync uses.
                var characteristics = await this.acapCharacteristicsLookup.GetAcapCharacteristicsAsync(camera, ct);
                if (!characteristics.SupportsRemoteAccessAcap)
                {
                    Log.Debug("Remote Access ACAP not supported for {0}", camera);
                    return AcapStatus.NotSupported;
                }
                var applicationStatus = await this.GetApplicationStatusAsync(camera, characteristics, ct);
                AcapStatus status = await this.ToAcapStatusAsync(camera, applicationStatus, ct);
                Log.Debug("Remote Access ACAP status {0} for {1}", status, camera);
                return status;
            }
            catch (NoContactException e)
            {
                // Catch clauses are tried in order, so the two specific mappings take effect
                // before the general VapixException handler.
                Log.Warn("Could not contact camera {0}. {1}", camera, e);
                return AcapStatus.NoContact;
            }
            catch (InvalidCredentialsException e)
            {
                Log.Warn("Wrong username or password for {0}. {1}", camera, e);
                return AcapStatus.InvalidCredentials;
            }
            catch (VapixException e)
            {
                Log.Warn("Camera error for {0}. {1}", camera, e);
                return AcapStatus.Error;
            }
        }

        private async Task<ApplicationStatus> GetApplicationStatusAsync(Camera camera, AcapCharacteristics characteristics, CancellationToken ct)
        {
            if (characteristics.CanListV2Applications)
            {
                return await this.ListV2ApplicationStatusAsync(camera, ct);
            }
            else
            {
                return await this.GetApplicationStatusForOlderEmbeddedVersionsAsync(CameraConvert.ToVapixDevice(camera), ct);
            }
        }

        private async Task<ApplicationStatus> ListV2ApplicationStatusAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                IEnumerable<CameraApplicationV2> applications = await this.applicationClient.ListInstalledApplicationsV2Async(CameraConvert.ToVapixDevice(camera), ct);
                // The name match is exact and case-sensitive. If several entries share the name,
                // the first listed is used, and no match gives NotInstalled.
                CameraApplicationV2 application = applications.FirstOrDefault(acap => acap.Name == "RemoteAccess");
                return application?.Status ?? ApplicationStatus.NotInstalled;
            }
            catch (VapixException e)
            {
                Log.Warn("Unable to list applications on {0}: {1}", camera, e);
                // A failed listing reads as not installed, so GetStatusAsync reports NotInstalled
                // for it rather than Error or NoContact.
                return ApplicationStatus.NotInstalled;
            }
        }

        /// <summary>
        /// Older firmware cannot list applications, so the state is found by starting the add-on
        /// and reading the control result, which tells a fresh start from one already running.
        /// Only a fresh start is followed by a stop, which returns the add-on to the state it had
        /// before the check.
        /// </summary>
        private async Task<ApplicationStatus> GetApplicationStatusForOlderEmbeddedVersionsAsync(VapixDevice device, CancellationToken ct)
        {
            ApplicationControlResult startResult;
            try
            {
                // Starting the add-on is itself the probe, so on older firmware every status check
                // can briefly run the add-on.
                startResult = await this.applicationClient.StartApplicationAsync(device, "RemoteAccess", ct);
            }
            catch (VapixException e)
            {
                Log.Warn("Failed to start the Remote Access ACAP on {0}: {1}", device, e);
                return ApplicationStatus.NotInstalled;
            }
            if (startResult == ApplicationControlResult.AlreadyRunning)
            {
                return ApplicationStatus.Running;
            }
            // Any start result other than a fresh start or one already running is reported as not
            // installed, including failures of the start call.
            if (startResult != ApplicationControlResult.Success)
            {
                return ApplicationStatus.NotInstalled;
            }
            // StopAsync is not inside a try, so its exceptions are not caught here and go up to
            // GetStatusAsync.
            await this.acapStartStopService.StopAsync(device, ct);
            return ApplicationStatus.Stopped;
        }

        private async Task<AcapStatus> ToAcapStatusAsync(Camera camera, ApplicationStatus applicationStatus, CancellationToken ct)
        {
            switch (applicationStatus)
            {
                case ApplicationStatus.NotInstalled:
                {
                    return AcapStatus.NotInstalled;
                }
                case ApplicationStatus.Stopped:
                {
                    return AcapStatus.Stopped;
                }
                case ApplicationStatus.Stopping:
                {
                    // A stopping add-on is reported the same as a stopped one.
                    return AcapStatus.Stopped;
                }
                case ApplicationStatus.Running:
                {
                    // The setup service is asked only in the Running case. A running add-on still
                    // waiting for its one-time setup is reported as WaitingForCredentials.
                    bool isAcapWaitingToBeConfigured = await this.onetimeSetupStatusService.IsAcapWaitingToBeConfiguredAsync(camera, ct);
                    return isAcapWaitingToBeConfigured ? AcapStatus.WaitingForCredentials : AcapStatus.Running;
                }
                default:
                {
                    // Any other ApplicationStatus value throws here, so each value that can be
                    // returned by the probes needs its own case above.
                    throw Asserter.FailException("Unknown status: {0}", applicationStatus);
                }
            }
        }
    }
}
