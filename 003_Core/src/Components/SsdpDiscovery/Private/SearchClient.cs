/*
 * Runs an SSDP search on every local IPv4 address and turns the responses into de-duplicated
 * device reports. SearchAsync starts one search agent per address; all agents push raw UDP
 * responses into one shared BlockingCollection. A single consumer task drains that queue, parses
 * each packet, downloads the device description from its LOCATION header and decides whether to
 * report the device now or hold it back. Held devices are reported only after the consumer loop
 * ends, and only if nothing already reported shares their host or unique name. Cancelling the
 * token completes the queue, which is what ends the consumer loop.
 */
namespace Core.Components.SsdpDiscovery.Private
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Core.Net;

    internal class SearchClient : ISearchClient
    {
        private readonly IIPAddressHelper ipAddressHelper;
        private readonly ISearchAgent searchAgent;
        /// <summary>
        /// Despite its name, this turns a LOCATION URL into an SsdpDevice by fetching the device
        /// description.
        /// </summary>
        private readonly ISsdpDeviceFactory packetProcessor;
        private readonly ISsdpPacketParser packetParser;
        public SearchClient(IIPAddressHelper ipAddressHelper, ISearchAgent searchAgent, ISsdpDeviceFactory packetProcessor, ISsdpPacketParser packetParser)
        {
            this.ipAddressHelper = ipAddressHelper;
            this.searchAgent = searchAgent;
            this.packetProcessor = packetProcessor;
            this.packetParser = packetParser;
        }

        /// <summary>
        /// The progress callback may run on thread-pool threads, concurrently, because each report
        /// is started with Task.Run. Cancellation and SsdpException are logged and swallowed, so
        /// the caller sees normal completion either way.
        /// </summary>
        public async Task SearchAsync(Action<SsdpDevice> progress, SearchOption searchOptions, CancellationToken ct)
        {
            Parameter.RequiresNotNull(progress, nameof(progress));
            Log.Info("SSDP discovery search starting.");
            try
            {
                // This queue has many producers, the agent callbacks, and one consumer.
                var packetsToProcess = new BlockingCollection<UdpResponse>();
                Task tasks;
                // The registration outlives the consumer, which disposes the queue, so a cancel
                // arriving in that gap hits the ObjectDisposedException handled in the callback.
                using (RegisterCancellationToken(ct, packetsToProcess))
                {
                    // The consumer starts before the agents so packets are drained as they arrive.
                    tasks = Task.Run(() => this.ProcessSsdpPacketsToDevicesAsync(packetsToProcess, progress, ct));
                    var taskList = new List<Task>();
                    foreach (var address in this.GetAddressesToSearch())
                    {
                        taskList.Add(this.searchAgent.SearchAsync(address, packet => SafeAddPacket(packetsToProcess, packet), searchOptions, ct));
                    }

                    await Task.WhenAll(taskList);
                    Log.Info("All search agents have finished");
                    // The consumer is awaited only after every agent has finished.
                    await tasks;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Search canceled");
            }
            catch (SsdpException e)
            {
                Log.Info("Search error: {0}", e);
            }

            Log.Info("Search complete");
        }

        /// <summary>
        /// Completing the queue is how cancellation stops the consumer loop, not only the token.
        /// </summary>
        private static CancellationTokenRegistration RegisterCancellationToken(CancellationToken ct, BlockingCollection<UdpResponse> packetsToProcess)
        {
            return ct.Register(() =>
                {
                    try
                    {
                        packetsToProcess.CompleteAdding();
                    }
                    catch (ObjectDisposedException)
                    {
                        Log.Info("Collection already closed");
                    }
                });
        }

        /// <summary>
        /// Packets that arrive after the queue is completed or disposed are dropped with a log
        /// line, so a late response does not fault its search agent.
        /// </summary>
        private static void SafeAddPacket(BlockingCollection<UdpResponse> packetsToProcess, UdpResponse udpResponse)
        {
            try
            {
                packetsToProcess.Add(udpResponse);
            }
            catch (ObjectDisposedException)
            {
                Log.Info("Packet found when collection was closed");
            }
            catch (ArgumentNullException)
            {
                Log.Warn("Packet found when collection was closed");
            }
            catch (InvalidOperationException)
            {
                Log.Info("Error, packet found when collection was closed");
            }
        }

        private IEnumerable<IPAddress> GetAddressesToSearch()
        {
            // The list is materialized so the log line and the caller see the same snapshot of
            // addresses.
            var ipAddresses = ipAddressHelper.LocalIpv4Addresses().ToList();
            Log.Info("SSDP searching on interfaces: {0}", string.Join(", ", ipAddresses));
            return ipAddresses;
        }

        /// <summary>
        /// The two sets and the hold dictionary are local to one search run, so de-duplication
        /// never spans separate SearchAsync calls.
        /// </summary>
        private async Task ProcessSsdpPacketsToDevicesAsync(BlockingCollection<UdpResponse> dataToProcess, Action<SsdpDevice> progress, CancellationToken ct)
        {
            Log.Debug("SSDP packets processor started");
            var reportedDeviceAddresses = new HashSet<string>();
            var reportedDeviceServiceNames = new HashSet<string>();
            var devicesOnHold = new ConcurrentDictionary<string, SsdpDevice>();
            var startedTasks = new List<Task>();

            try
            {
                // When the queue is completed and empty, Take throws InvalidOperationException; on
                // cancellation it throws OperationCanceledException; both simply end the loop.
                while (!dataToProcess.IsCompleted)
                {
                    await this.ProcessUdpResponseAsync(dataToProcess, progress, devicesOnHold, reportedDeviceAddresses, reportedDeviceServiceNames, startedTasks, ct);
                }
            }
            catch (InvalidOperationException) // If collection is completed.
            {
            }
            catch (OperationCanceledException) // Task canceled.
            {
            }

            Log.Info("Waiting for all tasks");
            // Progress callbacks started during the loop are awaited before held devices are
            // reported.
            await Task.WhenAll(startedTasks);

            Log.Info("Report left over devices");
            // Held devices get a throwaway task list, so their callbacks are started but not
            // awaited before this method returns.
            ReportDevices(devicesOnHold.Values, reportedDeviceAddresses, reportedDeviceServiceNames, new List<Task>(), progress);
            Log.Info("Left over devices reported");
            // After disposal, any further add from an agent lands in SafeAddPacket's
            // ObjectDisposedException handler.
            dataToProcess.Dispose();
        }

        private async Task ProcessUdpResponseAsync(BlockingCollection<UdpResponse> dataToProcess, Action<SsdpDevice> progress, ConcurrentDictionary<string, SsdpDevice> devicesOnHold, HashSet<string> reportedDeviceAddresses, HashSet<string> reportedDeviceServiceNames, IList<Task> startedTasks, CancellationToken ct)
        {
            // Take blocks this thread synchronously until a packet arrives, the queue completes or
            // the token is cancelled.
            var response = dataToProcess.Take(ct);
            var ssdpPacket = this.packetParser.ParseSearchResponsePacket(response.GetData());
            if (ssdpPacket == null)
            {
                return;
            }

            // The device id comes from the USN header and is checked against the reported unique
            // device names before any download is done.
            var deviceId = GetDeviceId(ssdpPacket);

            Uri uri;
            try
            {
                uri = new Uri(ssdpPacket["LOCATION"]);
            }
            catch (UriFormatException uriFormatException)
            {
                Log.Warn("Invalid location header value ({0}) in the ssdp packet, {1}", ssdpPacket["LOCATION"], uriFormatException);
                return;
            }

            var host = uri.Host;

            // This early filter skips the description download for hosts or ids that were already
            // reported.
            if (reportedDeviceAddresses.Contains(host) || reportedDeviceServiceNames.Contains(deviceId))
            {
                return;
            }

            await this.ProcessPacketAsync(progress, devicesOnHold, reportedDeviceAddresses, reportedDeviceServiceNames, response, ssdpPacket, startedTasks, ct);
        }

        private static void ReportDevices(IEnumerable<SsdpDevice> devices, HashSet<string> reportedDeviceAddresses, HashSet<string> reportedDeviceServiceNames, IList<Task> startedTasks, Action<SsdpDevice> progress)
        {
            foreach (var device in devices)
            {
                var address = device.DeviceDescriptionAddress.Host;
                string serviceName = device.UniqueDeviceName;

                if (!reportedDeviceAddresses.Contains(device.DeviceDescriptionAddress.Host) &&
                    !reportedDeviceServiceNames.Contains(serviceName))
                {
                    Log.Trace("Found device with SSDP: {0} - {1}", device.Address, device.SerialNumber);
                    reportedDeviceAddresses.Add(address);
                    reportedDeviceServiceNames.Add(serviceName);

                    // Use local reference to indicate that closure is with the local value.
                    var localDevice = device;
                    startedTasks.Add(Task.Run(() => progress(localDevice)));
                }
            }
        }

        private async Task ProcessPacketAsync(Action<SsdpDevice> progress, ConcurrentDictionary<string, SsdpDevice> devicesOnHold, HashSet<string> reportedDeviceAddresses, HashSet<string> reportedDeviceServiceNames, UdpResponse response, SsdpPacket ssdpPacket, IList<Task> startedTasks, CancellationToken ct)
        {
            try
            {
                // Descriptions are fetched one at a time, because the consumer awaits each
                // download before taking the next packet.
                var device = await this.packetProcessor.GetSsdpDeviceAsync(ssdpPacket["LOCATION"], ct);
                HandleDevice(device, response.Sender, reportedDeviceAddresses, reportedDeviceServiceNames, devicesOnHold, startedTasks, progress);
            }
            catch (SsdpException ssdpException)
            {
                Log.Warn("Downloading from {0}: {1}", ssdpPacket["LOCATION"], ssdpException.Message);
            }
        }

        /// <summary>
        /// Among held devices, the first one seen for a unique name wins, because TryAdd keeps the
        /// existing entry. A later clean device with the same name removes the held copy and is
        /// reported at once.
        /// </summary>
        private static void HandleDevice(SsdpDevice device, IPEndPoint senderEndPoint, HashSet<string> reportedAddresses, HashSet<string> reportedServiceNames, ConcurrentDictionary<string, SsdpDevice> devicesOnHold, IList<Task> startedTasks, Action<SsdpDevice> progress)
        {
            string address = device.DeviceDescriptionAddress.Host;
            string serviceName = device.UniqueDeviceName;

            if (reportedAddresses.Contains(address) || reportedServiceNames.Contains(serviceName))
            {
                return;
            }

            if (IsAddressLinkLocal(address) || HasHostMismatch(device, senderEndPoint) || IsSuspiciousDevice(device))
            {
                devicesOnHold.TryAdd(serviceName, device);
                return;
            }

            SsdpDevice previousDevice;
            devicesOnHold.TryRemove(serviceName, out previousDevice);
            ReportDevices(new[] { device }, reportedAddresses, reportedServiceNames, startedTasks, progress);
        }

        private static bool IsSuspiciousDevice(SsdpDevice device)
        {
            // The match is a case-insensitive substring test against each listed model name.
            return SuspiciousModelNames.Any(s => device.ModelName.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool HasHostMismatch(SsdpDevice device, IPEndPoint senderEndPoint)
        {
            // This compares the host text in the description URL with the sender's IP text, so a
            // URL using a host name instead of an IP, such as device.local, also counts as a
            // mismatch.
            return !string.Equals(device.DeviceDescriptionAddress.Host, senderEndPoint.Address.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsAddressLinkLocal(string address)
        {
            return address.StartsWith(LinkLocalPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// If the ST (or NT) header equals the USN, the whole USN is the id. Otherwise the id is
        /// the text before the last "::": with USN "uuid:abc::upnp:rootdevice" it is "uuid:abc". A
        /// USN without "::" is returned whole.
        /// </summary>
        private static string GetDeviceId(SsdpPacket packet)
        {
            string st;

            var usn = packet["USN"];
            if (packet.TryGetValue("ST", out st) || packet.TryGetValue("NT", out st))
            {
                if (string.Compare(st, usn, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return usn;
                }
            }

            var index = usn.LastIndexOf(UsnNameSplit, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return usn;
            }

            return usn.Substring(0, index);
        }

        private const string UsnNameSplit = "::";

        private const string LinkLocalPrefix = "169.254.";

        private static readonly IEnumerable<string> SuspiciousModelNames = new[] { "twonky" };
    }
}
