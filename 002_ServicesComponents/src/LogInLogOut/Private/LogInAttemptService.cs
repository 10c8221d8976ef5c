/*
 * Runs one password log-in attempt against a set of devices by racing several sources of
 * connection info per device and keeping the first result reported for each serial number.
 * LogInAsync creates one completion source per distinct serial number and then starts three
 * feeders: the devices' own connection info, the discovery service, and a remote-access path for
 * local connections. Each feeder calls an add action that starts at most one log-in task per
 * connection info. Every task reports through a report action that sets a serial number's
 * completion source once. When all serial numbers have results, the caller's token source is
 * cancelled, started tasks are awaited and the results are merged.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Services.Components.DeviceConnection;
using Services.Components.UserAccess;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using IDeviceConnectivityService = Services.Components.DeviceConnection.IDeviceConnectivityService;


namespace Services.Components.LogInLogOut.Private
{
    internal class LogInAttemptService : ILogInAttemptService
    {
        private readonly ILogInDiscoveryService logInDiscoveryService;
        private readonly IDeviceLogInService deviceLogInService;
        private readonly IResultMerger resultMerger;
        private readonly IDeviceConnectivityService deviceConnectivityService;
        private readonly IConnectionInfoConverter connectionInfoCoverter;
        private readonly TimeSpan discoveryTimeout;

        public LogInAttemptService(
            ILogInDiscoveryService logInDiscoveryService, IDeviceLogInService deviceLogInService, 
            IResultMerger resultMerger, IDiscoveryTimeoutSetting discoveryTimeout,
            IDeviceConnectivityService deviceConnectivityService, IConnectionInfoConverter connectionInfoCoverter)
        {
            this.logInDiscoveryService = logInDiscoveryService;
            this.deviceLogInService = deviceLogInService;
            this.resultMerger = resultMerger;
            this.deviceConnectivityService = deviceConnectivityService;
            this.connectionInfoCoverter = connectionInfoCoverter;
            // The timeout is copied here and used in two ways: as the full wait after a device
            // exception, and as the minimum time before a NoContact result is reported.
            this.discoveryTimeout = discoveryTimeout.Timeout;
        }


        /// <summary>
        /// The caller's token source is cancelled by this method once every device has a result,
        /// which stops discovery and any log-in still in progress.
        /// </summary>
        public async Task<LogInAttemptResult> TryLogInAsync(
            string password, IEnumerable<AsyncDeviceConnection> deviceConnections, CancellationTokenSource cts)
        {
            Parameter.RequiresNotNull(password);
            Parameter.RequiresNotNull(deviceConnections);

            Log.Info("New log in attempt started");

            var devices = deviceConnections.ToList();

            if (!devices.Any())
            {
                // With no devices, this returns Ok at Administrator level with no connections,
                // without starting discovery or calling the merger.
                return new LogInAttemptResult(LogInResult.Ok, UserAccessLevel.Administrator, Enumerable.Empty<DeviceConnectionInfo>());
            }
            else
            {
                // Shared by the feeders and add actions, which add tasks concurrently from
                // different threads, so a concurrent bag is needed.
                var startedTasks = new ConcurrentBag<Task>();
                var deviceLogInResults = await LogInAsync(password, devices, startedTasks, cts.Token);

                Log.Info("Finished log in for all devices");
                // Cancelling before the wait below ends pending delays and log-ins early. Tasks
                // that then report Canceled are ignored, because every completion source is
                // already set.
                cts.Cancel();

                await Task.WhenAll(startedTasks);

                Log.Info("Cleanup done");

                return resultMerger.GetMergedLogInAttemptResult(deviceLogInResults);
            }
        }


        private async Task<IEnumerable<DeviceLogInResult>> LogInAsync(
            string password, IReadOnlyList<AsyncDeviceConnection> devices, 
            ConcurrentBag<Task> startedTasks, CancellationToken ct)
        {
            var logInAttempts = GetLogInAttempts(devices);
            var startedLogInAttempts = new ConcurrentDictionary<DeviceConnectionInfo, int>();
            var startedRemoteAccessLogInAttempts = new ConcurrentDictionary<DeviceConnectionInfo, int>();

            var addLogInAttemptAction = GetAddLogInAttemptAction(
                password, logInAttempts.ToDictionary(d => d.Key.SerialNumber, d => d.Value), startedLogInAttempts, startedTasks, ct);
            // Holds only local connections, but it shares the same completion sources. For a local
            // device, the normal and remote-access paths therefore race, and whichever reports
            // first sets that serial number's result.
            var remoteAccessLogInAttempts = logInAttempts.Where(d => d.Key.IsLocalConnection).ToDictionary(d => d.Key.SerialNumber, d => d.Value);
            var addLogInRemoteAccessAttemptAction = GetAddLogInRemoteAccessAttemptAction(
                password, remoteAccessLogInAttempts, startedRemoteAccessLogInAttempts, startedTasks, ct);

            startedTasks.Add(StartLogInAttemptsAsync(devices, addLogInAttemptAction));
            // Discovery gets the same add action, so devices found on the network start log-in
            // tasks too, while already started connection info is skipped.
            startedTasks.Add(logInDiscoveryService.StartDiscoveryAsync(addLogInAttemptAction, ct));
            startedTasks.Add(StartLogInAttemptsAsync(devices.Where(d => d.IsLocalConnection), addLogInRemoteAccessAttemptAction));

            // Only the completion sources are awaited here, not the feeder tasks, so this finishes
            // as soon as each serial number has one result.
            var attempts = logInAttempts.Values.Select(attempt => attempt.Task).ToList();

            return await Task.WhenAll(attempts);
        }


        private static Dictionary<AsyncDeviceConnection, TaskCompletionSource<DeviceLogInResult>> GetLogInAttempts(IEnumerable<AsyncDeviceConnection> devices)
        {
            // Collapses connections that share a serial number, compared ordinally, so each serial
            // number gets exactly one completion source.
            return devices.Distinct(
                (dev1, dev2) => string.Equals(dev1.SerialNumber, dev2.SerialNumber)).ToDictionary(device => device, device => new TaskCompletionSource<DeviceLogInResult>());
        }


        private Action<DeviceConnectionInfo> GetAddLogInAttemptAction(
            string password, IDictionary<string, TaskCompletionSource<DeviceLogInResult>> logInAttempts, 
            ConcurrentDictionary<DeviceConnectionInfo, int> startedLogInAttempts, ConcurrentBag<Task> startedTasks, CancellationToken ct)
        {
            return device =>
            {
                // a device without any tasks waiting for result means we are no longer interested by it
                if (logInAttempts.Keys.All(serialNumber => !string.Equals(serialNumber, device.SerialNumber)))
                {
                    return;
                }

                // Each call builds a new report action, but all of them close over the same
                // dictionary and so set the same completion sources.
                var reportAction = GetReportAction(logInAttempts);
                // TryAdd fails for connection info already started on this path, so each distinct
                // address is tried at most once per path. The normal and remote paths use separate
                // dictionaries, so the same info can still be tried once on each.
                if (startedLogInAttempts.TryAdd(device, 0))
                {
                    startedTasks.Add(TryLogInDeviceAsync(device, password, reportAction, ct));
                }
            };
        }


        private Action<DeviceConnectionInfo> GetAddLogInRemoteAccessAttemptAction(
             string password, IDictionary<string, TaskCompletionSource<DeviceLogInResult>> logInAttempts,
             ConcurrentDictionary<DeviceConnectionInfo, int> startedLogInAttempts, ConcurrentBag<Task> startedTasks, CancellationToken ct)
        {
            return device =>
            {
                // a device without any tasks waiting for result means we are no longer interested by it
                if (logInAttempts.Keys.All(serialNumber => !string.Equals(serialNumber, device.SerialNumber)))
                {
                    return;
                }

                var reportAction = GetReportAction(logInAttempts);
                // Mirrors the normal add action but starts the remote-access log-in. Serial
                // numbers outside the local subset are dropped by the check above.
                if (startedLogInAttempts.TryAdd(device, 0))
                {
                    startedTasks.Add(TryLogInRemoteAccessDeviceAsync(device, password, reportAction, ct));
                }
            };
        }


        /// <summary>
        /// Both exception cases are converted into a result that is reported only after a full
        /// discovery timeout, giving other paths time to report a better result first. Any other
        /// exception faults the task.
        /// </summary>
        private async Task TryLogInRemoteAccessDeviceAsync(
                DeviceConnectionInfo deviceConnection, string password, Action<DeviceLogInResult> reportAction, CancellationToken ct)
        {
            Log.Info($"Start remote log in device {deviceConnection.SerialNumber}, address {deviceConnection.Address}:{deviceConnection.Port}");

            try
            {
                LogInResultForDevice logInResult;
                try
                {
                    await LogInRemoteAccessDeviceAsync(deviceConnection, password, reportAction, ct);
                    // The inner method either reported its own result or skipped the device
                    // because it was reachable locally.
                    return;
                }
                catch (WrongDeviceException)
                {
                    logInResult = LogInResultForDevice.NoContact;
                }
                catch (UnknownDeviceException)
                {
                    logInResult = LogInResultForDevice.InvalidCredentials;
                }

                await Task.Delay(discoveryTimeout, ct);

                reportAction(new DeviceLogInResult(deviceConnection, logInResult));
            }
            catch (OperationCanceledException)
            {
                Log.Info("Cancelling while waiting for discovery");

                // Cancellation during either the log-in or the delay reports Canceled, using the
                // connection info converted by ConvertToRemote.
                reportAction(new DeviceLogInResult(connectionInfoCoverter.ConvertToRemote(deviceConnection), LogInResultForDevice.Canceled));
            }
        }

        private async Task LogInRemoteAccessDeviceAsync(
            DeviceConnectionInfo deviceConnection, string password, Action<DeviceLogInResult> reportAction, CancellationToken ct)
        {
            var requestStopwatch = Stopwatch.StartNew();

            // An empty credential is used here only to probe whether the device can be reached
            // directly.
            var networkCredential = new NetworkCredential();
            var deviceReachable = await deviceConnectivityService.TryContactDeviceAsync(deviceConnection, networkCredential, ct);
            if (deviceReachable)
            {
                Log.Info($"Device {deviceConnection.SerialNumber} is locally accessible on {deviceConnection.Address}:{deviceConnection.Port}. Skipping remote access login attempt.");
                // A locally reachable device gets no report from this path, so its result comes
                // from the normal log-in path.
                return;
            }

            var logInResult = await deviceLogInService.TryRemoteLogInAsync(deviceConnection, password, ct);

            requestStopwatch.Stop();

            // if we failed to properly establish communication, but the request time was less than the discovery timeout,
            // wait until we know for sure
            if (logInResult.LogInResult == LogInResultForDevice.NoContact)
            {
                // For example, with a 10 s timeout and a request that took 3 s, this waits 7 s
                // before reporting NoContact. If the request took 12 s, the delay is negative and
                // the result is reported at once.
                var delay = discoveryTimeout - requestStopwatch.Elapsed;
                if (delay > TimeSpan.Zero)
                {
                    Log.Info($"No contact fast - sleeping {delay} to give discovery time to finish");

                    await Task.Delay(delay, ct);
                }
            }

            // Any result is reported, including success and invalid credentials. Only NoContact is
            // held back until the timeout has passed.
            reportAction(logInResult);
        }


        private static Action<DeviceLogInResult> GetReportAction(IDictionary<string, TaskCompletionSource<DeviceLogInResult>> logInAttempts)
        {
            return deviceLogInResult =>
            {
                // The lookup is by serial number, so results from every path and address for one
                // device land on the same completion source.
                var logInAttempt = logInAttempts[deviceLogInResult.DeviceConnectionInfo.SerialNumber];
                // TrySetResult fails once a result is already set, so later reports, including
                // Canceled ones sent after cancellation, are only logged at debug level.
                if (logInAttempt.TrySetResult(deviceLogInResult))
                {
                    Log.Info("Log in result for {0}, using {1}:{2}, result {3}",
                        deviceLogInResult.DeviceConnectionInfo.SerialNumber, deviceLogInResult.DeviceConnectionInfo.Address, deviceLogInResult.DeviceConnectionInfo.Port, deviceLogInResult.LogInResult);
                }
                else
                {
                    Log.Debug("Ignored log in result for {0}, using {1}:{2}, result {3}",
                       deviceLogInResult.DeviceConnectionInfo.SerialNumber, deviceLogInResult.DeviceConnectionInfo.Address, deviceLogInResult.DeviceConnectionInfo.Port, deviceLogInResult.LogInResult);
                }
            };
        }


        /// <summary>
        /// Starts one task per connection that waits for that connection's info, so a slow device
        /// does not delay attempts on the others.
        /// </summary>
        private static Task StartLogInAttemptsAsync(
            IEnumerable<AsyncDeviceConnection> deviceConnections, Action<DeviceConnectionInfo> addLogInAttemptAction)
        {
            var deviceTasks = new List<Task>();
            foreach (var asyncDeviceConnection in deviceConnections)
            {
                deviceTasks.Add(CreateTryLogInDeviceAsync(addLogInAttemptAction, asyncDeviceConnection));
            }

            return Task.WhenAll(deviceTasks);
        }

        private static async Task CreateTryLogInDeviceAsync(Action<DeviceConnectionInfo> addLogInAttemptAction, AsyncDeviceConnection asyncDeviceConnection)
        {
            var deviceConnectionInfo = await asyncDeviceConnection.DeviceConnectionInfoTask;
            // A null connection info starts nothing, so that serial number's result must come from
            // discovery or the remote-access path.
            if (deviceConnectionInfo != null)
            {
                addLogInAttemptAction(deviceConnectionInfo);
            }
        }


        /// <summary>
        /// The same exception handling and delays as the remote-access variant, but it calls the
        /// plain device log-in without a reachability probe.
        /// </summary>
        private async Task TryLogInDeviceAsync(
                DeviceConnectionInfo deviceConnection, string password, Action<DeviceLogInResult> reportAction, CancellationToken ct)
        {
            Log.Info($"Start log in device {deviceConnection.SerialNumber}, address {deviceConnection.Address}:{deviceConnection.Port}");

            try
            {
                LogInResultForDevice logInResult;
                try
                {
                    await LogInDeviceAsync(deviceConnection, password, reportAction, ct);
                    return;
                }
                catch (WrongDeviceException)
                {
                    logInResult = LogInResultForDevice.NoContact;
                }
                catch (UnknownDeviceException)
                {
                    logInResult = LogInResultForDevice.InvalidCredentials;
                }

                await Task.Delay(discoveryTimeout, ct);

                reportAction(new DeviceLogInResult(deviceConnection, logInResult));
            }
            catch (OperationCanceledException)
            {
                Log.Info("Cancelling while waiting for discovery");

                reportAction(new DeviceLogInResult(connectionInfoCoverter.ConvertToRemote(deviceConnection), LogInResultForDevice.Canceled));
            }
        }

        private async Task LogInDeviceAsync(
            DeviceConnectionInfo deviceConnection, string password, Action<DeviceLogInResult> reportAction, CancellationToken ct)
        {
            var requestStopwatch = Stopwatch.StartNew();

            var logInResult = await deviceLogInService.TryLogInAsync(deviceConnection, password, ct);

            requestStopwatch.Stop();

            // if we failed to properly establish communication, but the request time was less than the discovery timeout,
            // wait until we know for sure
            if (logInResult.LogInResult == LogInResultForDevice.NoContact)
            {
                // The same minimum-wait rule as on the remote path: a fast NoContact is held until
                // the discovery timeout has elapsed since the request started.
                var delay = discoveryTimeout - requestStopwatch.Elapsed;
                if (delay > TimeSpan.Zero)
                {
                    Log.Info($"No contact fast - sleeping {delay} to give discovery time to finish");

                    await Task.Delay(delay, ct);
                }
            }

            reportAction(logInResult);
        }
    }
}
