/*
 * Tracks cameras being set up for internet access and reports each one's state to a status service
 * until it is verified or stopped. StartNotifying registers a camera by serial number, starts that
 * camera's own parameter monitor, and starts one shared loop if none is running. After a
 * one-second offset, the loop makes a pass over every registered camera, then waits five seconds
 * before the next. A pass reads the camera's latest external address and asks the dynamic DNS
 * service what address and port it holds for that serial. It reports Verified when both agree,
 * Verifying while time remains, and Unresolvable, IncompatibleNetwork or Failing after the
 * timeout. Verified cameras are removed, the site settings are synchronized once no camera is
 * still verifying, and the loop stops when the last camera is removed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.Async;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix.Parameters.Network.Dns;
using Telvonex.Vapix.Parameters.Network.UPnP;
using Telvonex.Web;
using Telvonex.Web.OAuth;
using Services.Components.Cameras;
using Services.Components.InternetAccess.OAuth;
using Services.Components.InternetAccess.Private;

namespace Services.Components.InternetAccess.Monitoring.Private
{
    internal class CameraStateNotifyingService : ICameraStateNotifyingService
    {
        /// <summary>
        /// Server results carrying this address or port count as having no data; see
        /// HasDataAtMyTelvonex.
        /// </summary>
        private const string IllegalIpAddress = "0.0.0.0";
        private const int IllegalPort = 0;
        private const string ExternalIpMessage = "MyTelvonex ExternalIP: {0}, Camera ExternalIP: {1}";
        private const string ExternalPortMessage = "MyTelvonex ExternalPort: {0}, Camera ExternalPort: {1}";

        private readonly IInternetCameraStatusService statusService;
        private readonly ITimeoutService timeoutService;
        private readonly Func<Camera, ICameraParametersMonitor> cameraParameterMonitorProvider;
        private readonly IInternetSiteSyncService internetSiteSyncService;
        /// <summary>
        /// Registered cameras keyed by serial number; each entry holds the camera's parameter
        /// monitor and the token source that stops it.
        /// </summary>
        private readonly ConcurrentDictionary<string, MonitorParameters> monitoredCameras;
        private readonly IDynamicDnsService dynamicDnsService;
        private readonly ITokenCredentialsService tokenCredentialsService;
        private readonly ICameraParametersParser cameraParametersParser;
        private readonly ITimeSource timeSource;

        /// <summary>
        /// Used both as the polling interval handed to each camera's parameter monitor and as the
        /// pause between monitoring passes.
        /// </summary>
        private readonly TimeSpan monitorDelay = TimeSpan.FromSeconds(5);
        private readonly TimeSpan offsetDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Set synchronously when StartMonitoringAsync begins, before its first await, so a later
        /// StartNotifying call sees it and does not start a second loop; cleared only in
        /// StopNotifying when the last camera leaves.
        /// </summary>
        private bool isMonitoring;
        /// <summary>
        /// Kept across passes so that a verification seen while another camera was still verifying
        /// still triggers a sync in a later pass.
        /// </summary>
        private bool hasPendingSave;
        private CancellationTokenSource notifyMonitorTokenSource;

        public CameraStateNotifyingService(IInternetCameraStatusService statusService, ITimeoutService timeoutService, Func<Camera, ICameraParametersMonitor> cameraParameterMonitorProvider, IInternetSiteSyncService internetSiteSyncService, IDynamicDnsService dynamicDnsService, ITokenCredentialsService tokenCredentialsService, ICameraParametersParser cameraParametersParser, ITimeSource timeSource)
        {
            this.statusService = statusService;
            this.timeoutService = timeoutService;
            this.cameraParameterMonitorProvider = cameraParameterMonitorProvider;
            this.internetSiteSyncService = internetSiteSyncService;
            this.dynamicDnsService = dynamicDnsService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.cameraParametersParser = cameraParametersParser;
            this.timeSource = timeSource;
            monitoredCameras = new ConcurrentDictionary<string, MonitorParameters>();
        }

        public void StartNotifying(Camera camera)
        {
            Parameter.RequiresNotNull(camera);

            var parameterMonitor = cameraParameterMonitorProvider(camera);
            var cts = new CancellationTokenSource();
            var values = new MonitorParameters(parameterMonitor, cts);
            // If the serial is already registered the add fails, and the new monitor is neither
            // stored nor started; the existing one keeps running.
            var success = monitoredCameras.TryAdd(camera.SerialNumber, values);

            if (success)
            {
                parameterMonitor.StartMonitorAsync(monitorDelay, cts.Token).FailOnFaulted();
            }

            if (!isMonitoring)
            {
                // A fresh token source for each loop, because the previous one was cancelled when
                // the last camera was removed.
                notifyMonitorTokenSource = new CancellationTokenSource();
                StartMonitoringAsync(notifyMonitorTokenSource.Token).FailOnFaulted();
            }
        }

        public void CancelAll()
        {
            // ConcurrentDictionary.Keys returns a snapshot, so StopNotifying removing entries
            // inside this loop does not disturb the enumeration.
            foreach (var camera in monitoredCameras.Keys)
            {
                statusService.NotifyStatus(new InternetAccessCameraState(camera, SiteCameraState.Canceled));
                StopNotifying(camera);
            }
        }

        public void StopNotifying(string serialNumber)
        {
            Parameter.RequiresNotNull(serialNumber);

            MonitorParameters values;
            if (monitoredCameras.TryRemove(serialNumber, out values))
            {
                values.CancellationTokenSource.Cancel();
                // Clearing the timeout entry gives a later StartNotifying for the same serial a
                // full new timeout window.
                timeoutService.RemoveTimeout(serialNumber);
            }

            // Stops the shared loop once no camera is left; the next StartNotifying starts a new
            // one.
            if (!monitoredCameras.Any() && isMonitoring)
            {
                notifyMonitorTokenSource.Cancel();
                isMonitoring = false;
            }
        }

        private async Task StartMonitoringAsync(CancellationToken ct)
        {
            try
            {
                isMonitoring = true;
                // Cancellation during either delay or inside a pass ends the loop through the
                // OperationCanceledException caught below.
                await timeSource.DelayAsync(offsetDelay, ct);
                while (!ct.IsCancellationRequested)
                {
                    await PerformMonitoringAsync(ct);

                    await timeSource.DelayAsync(monitorDelay, ct);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Camera Monitor loop has been canceled");
            }
        }

        private async Task PerformMonitoringAsync(CancellationToken ct)
        {
            var internetAccessPropertiesShouldSave = false;
            var hasStalled = false;
            // Takes a snapshot, because a verified camera is removed from the dictionary by
            // StopNotifying during this loop.
            var monitorParameters = monitoredCameras.ToArray();
            foreach (var monitor in monitorParameters)
            {
                ct.ThrowIfCancellationRequested();

                var valueInMonitor = monitor.Value.CameraParametersMonitor.CurrentValue;
                var externalAddress = GetExternalIpAddress(valueInMonitor);

                DnsResolveResult resolveResult = null;

                // No address means the camera reported an error state or no parsable external IP;
                // DNS is then not queried, and only the timeout decides the status.
                if (externalAddress != null)
                {
                    try
                    {
                        resolveResult = await ResolveDnsAsync(monitor.Key, ct);
                    }
                    catch (InvalidCredentialsWebException exception)
                    {
                        Log.Warn("The token credentials are invalid: {0}", exception);
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.InvalidCredentialsMyTelvonex));
                        // Skipping to the next camera here means this one is not reported as
                        // Verifying and does not hold back the settings sync in this pass.
                        continue;
                    }
                    catch (NoContactWebException exception)
                    {
                        Log.Warn("The request timed out or there was no contact with server: {0}", exception);
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.NoContactMyTelvonex));
                        continue;
                    }

                    if (IsCameraResolvable(resolveResult, monitor.Key, valueInMonitor.Parameters))
                    {
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.Verified));
                        internetAccessPropertiesShouldSave = true;
                        // If this was the last camera, this also cancels ct, so the next
                        // DelayAsync in the loop throws and the loop ends.
                        StopNotifying(monitor.Key);

                        continue;
                    }
                }

                // The first IsTimeout call for a serial starts its window and returns false, so a
                // camera is reported Verifying at least once.
                if (timeoutService.IsTimeout(monitor.Key))
                {
                    Log.Info("Camera has timed out. {0}", monitor.Key);

                    // Because the timeout entry stays in place, a timed-out camera gets one of
                    // these three states on every pass until it is stopped. A server answer
                    // without an IP means the server holds nothing for this serial.
                    if (externalAddress != null && resolveResult != null && resolveResult.ExternalIp == null)
                    {
                        Log.Warn("No data from MyTelvonex. Wrong user or camera has not sent data to axiscam");
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.Unresolvable));
                    }
                    else if (externalAddress != null && IsCameraBehindRouter(resolveResult, monitor.Key, externalAddress))
                    {
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.IncompatibleNetwork));
                    }
                    else
                    {
                        statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.Failing));
                    }
                }
                else
                {
                    statusService.NotifyStatus(new InternetAccessCameraState(monitor.Key, SiteCameraState.Verifying));
                    // Any camera still inside its timeout window holds back the settings sync for
                    // this pass.
                    hasStalled = true;
                }
            }

            // Settings are saved only when at least one camera was verified since the last save
            // and none is still verifying in this pass. Otherwise the save waits for a later pass.
            hasPendingSave |= internetAccessPropertiesShouldSave;
            if (hasPendingSave && !hasStalled)
            {
                hasPendingSave = false;
                // CancellationToken.None lets the sync finish even when verifying the last camera
                // has just cancelled the loop token.
                await internetSiteSyncService.SynchronizeAsync(false, CancellationToken.None);
            }
        }

        private static IPAddress GetExternalIpAddress(CameraParametersMonitorData cameraParametersMonitorValue)
        {
            // These error states from the camera monitor carry no usable parameters, so no
            // external address is derived from them.
            if (cameraParametersMonitorValue.Status == SiteCameraState.CameraError ||
                cameraParametersMonitorValue.Status == SiteCameraState.NoContact ||
                cameraParametersMonitorValue.Status == SiteCameraState.InvalidCredentials)
            {
                return null;
            }

            // NameValueCollection returns null for a missing key; the IsNullOrEmpty check then
            // yields a null result, the same as for an unparsable value.
            var str = cameraParametersMonitorValue.Parameters[NATTraversal.ExternalIPAddress];
            IPAddress address;
            if (!string.IsNullOrEmpty(str) && IPAddress.TryParse(str, out address))
            {
                return address;
            }

            return null;
        }

        private async Task<DnsResolveResult> ResolveDnsAsync(string serialNumber, CancellationToken ct)
        {
            var credentials = tokenCredentialsService.GetCredentials();
            // Missing credentials raise the same exception type the caller catches for rejected
            // credentials, so it reports InvalidCredentialsMyTelvonex either way.
            if (credentials == null)
            {
                Log.Warn("No credentials to MyTelvonex found {0}", serialNumber);
                throw new InvalidCredentialsWebException("No credentials to MyTelvonex found");
            }

            return await dynamicDnsService.ResolveCameraAsync(serialNumber, credentials, ct);
        }

        private bool IsCameraResolvable(DnsResolveResult serverResolveResult, string serialNumber, System.Collections.Specialized.NameValueCollection parameters)
        {
            if (!HasDataAtMyTelvonex(serverResolveResult, serialNumber))
            {
                return false;
            }

            IPAddress cameraExternalIp;
            int? cameraExternalPort;
            // The parser supplies the camera's own view of its external IP and port; if they
            // cannot be read, the camera is not resolvable yet.
            if (!cameraParametersParser.TryParse(parameters, out cameraExternalIp, out cameraExternalPort))
            {
                Log.Info("Could not parse ExternalIP or Port from Camera. {0}", serialNumber);
                return false;
            }

            Log.Info("ExternalIP and port resolved. {0}", serialNumber);
            Log.Info(ExternalIpMessage, serverResolveResult.ExternalIp, cameraExternalIp);
            Log.Info(ExternalPortMessage, serverResolveResult.ExternalPort, cameraExternalPort);

            // Nullable Equals compares values, so a null camera port never matches the server's
            // port, which HasDataAtMyTelvonex has already checked is set.
            return cameraExternalIp.Equals(serverResolveResult.ExternalIp) && cameraExternalPort.Equals(serverResolveResult.ExternalPort);
        }

        private static bool HasDataAtMyTelvonex(DnsResolveResult serverResolveResult, string serialNumber)
        {
            if (serverResolveResult == null ||
                serverResolveResult.ExternalIp == null ||
                serverResolveResult.ExternalIp.ToString().Equals(IllegalIpAddress) ||
                serverResolveResult.ExternalPort == null ||
                serverResolveResult.ExternalPort == IllegalPort)
            {
                Log.Info("No ExternalIP or Port at MyTelvonex. {0}", serialNumber);
                return false;
            }

            return true;
        }

        private static bool IsCameraBehindRouter(DnsResolveResult serverResolveResult, string serialNumber, IPAddress externalAddress)
        {
            if (!HasDataAtMyTelvonex(serverResolveResult, serialNumber))
            {
                return false;
            }

            Log.Info("ExternalIP and port resolved. {0}", serialNumber);
            Log.Info(ExternalIpMessage, serverResolveResult.ExternalIp, externalAddress);

            // Only the IPs are compared, and ports play no part; an address that differs from the
            // server's is read as a camera behind a router.
            return !externalAddress.Equals(serverResolveResult.ExternalIp);
        }
    }
}
