/*
 * Installs a batch of cameras by grouping the entries by serial number and running one install
 * sequence per group at the same time. It then collects the entries whose result is not
 * successful. Each group's firmware is the product whose Name matches the model name of the
 * group's first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix.Disks;
using Telvonex.Web.Firmware;
using Telvonex.Web.Firmware.Exceptions;

namespace Services.Components.InstallCameras
{
    public class InstallService : IInstallService
    {
        private readonly IInstallSequence installSequence;

        public InstallService(IInstallSequence installSequence)
        {
            this.installSequence = installSequence;
        }

        public async Task<InstallResult> InstallCamerasAsync(
            IEnumerable<InstallCamera> cameras, 
            string password, 
            IEnumerable<Product> modelFirmwareList, 
            Action<InstallationStatus, InstallCamera> installationStatus, 
            CancellationToken skipDownloadToken)
        {
            Parameter.RequiresNotNull(cameras,"InstallCamerasAsync");
            // An empty batch is rejected before any grouping or logging.
            Parameter.Requires(cameras.Any(), "InstallCamerasAsync");
            Parameter.RequiresNotNullOrWhiteSpace(password, "InstallCamerasAsync");

            Log.Info("Installing {0} camera(s)", cameras.Count());

            // Entries A and B with serial S1 and entry C with serial S2 give two groups, so only
            // two sequences run.
            var sameSerialGroups = cameras.GroupBy(i => i.SerialNumber).ToList();

            // FirstOrDefault gives the default value when no product name matches, and that value
            // is passed on as the firmware. ToList starts every sequence now, so they run at the
            // same time.
            var taskList = sameSerialGroups.Select(sameSerial => 
                installSequence.SetupSequenceAsync(
                sameSerial, 
                password, 
                modelFirmwareList.FirstOrDefault(p => sameSerial.First().ModelName == p.Name),
                installationStatus, 
                skipDownloadToken)).ToList();

            await TaskEx.WhenAll(taskList);
                
            Log.Info("All installs completed");

            // If group S1 fails, its sequence marks both A and B as failed, so this list holds A
            // and B.
            var failedDevices =
            taskList.SelectMany(t => t.Result)
                    .Where(result => result.IsSuccessful != true)
                    .Select(r => r.Camera)
                    .ToList();

            return new InstallResult(failedDevices);
        }
    }
}
