/*
 * Runs the full setup of one physical device, identified by a group of install entries that share
 * a serial number, by calling each injected installation step in a fixed order and turning the
 * outcome into one result per entry. Most steps act on the first entry alone, while the disk and
 * stream-profile steps receive the whole group, and the disk result is passed on to the
 * stream-profile step. Progress goes out through the caller's status callback as FormatSdCard,
 * then Configuration, then Done. Two exception types become failed results; any other exception
 * propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using Telvonex.Vapix;
using Telvonex.Vapix.Disks;
using Telvonex.Web.Firmware;
using Telvonex.Web.Firmware.Exceptions;

namespace Services.Components.InstallCameras
{
    public class InstallSequence : IInstallSequence
    {
        private readonly IUserInstallation userInstallation;

        private readonly IDiskInstallation diskInstallation;

        private readonly ITimeInstallation timeInstallation;

        private readonly IStatusInstallation statusInstallation;

        private readonly IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation;

        private readonly ICaptureFrequencyInstallation frequencyInstallation;

        private readonly IDnsInstallation dnsInstallation;

        private readonly IAudioInstallation audioInstallation;

        private readonly IInitialWebGuiParametersInstallation initialWebGuiParametersInstallation;

        private readonly IFirmwareInstallation firmwareInstallation;

        private readonly IRemoteAccessInstallation remoteAccessInstallation;

        public InstallSequence(
            IUserInstallation userInstallation,
            IDiskInstallation diskInstallation,
            IDnsInstallation dnsInstallation,
            ITimeInstallation timeInstallation,
            IStatusInstallation statusInstallation,
            IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation,
            ICaptureFrequencyInstallation frequencyInstallation,
            IAudioInstallation audioInstallation,
            IInitialWebGuiParametersInstallation initialWebGuiParametersInstallation,
            IFirmwareInstallation firmwareInstallation, 
            IRemoteAccessInstallation remoteAccessInstallation)
        {
            this.userInstallation = userInstallation;
            this.diskInstallation = diskInstallation;
            this.dnsInstallation = dnsInstallation;
            this.timeInstallation = timeInstallation;
            this.statusInstallation = statusInstallation;
            this.streamProfileActionRuleInstallation = streamProfileActionRuleInstallation;
            this.frequencyInstallation = frequencyInstallation;
            this.audioInstallation = audioInstallation;
            this.initialWebGuiParametersInstallation = initialWebGuiParametersInstallation;
            this.firmwareInstallation = firmwareInstallation;
            this.remoteAccessInstallation = remoteAccessInstallation;
        }

        /// <summary>
        /// Returns a list with one CameraResult per entry in camerasSameSerial, and all of them
        /// share the same success flag, because the entries describe the same device.
        /// </summary>
        public async Task<IEnumerable<CameraResult>> SetupSequenceAsync(
            IEnumerable<InstallCamera> camerasSameSerial, 
            string password, 
            Product productFirmware,
            Action<InstallationStatus, InstallCamera> installationStatus, 
            CancellationToken skipDownloadToken)
        {
            Parameter.RequiresNotNull(camerasSameSerial, "SetupSequenceAsync");
            // An empty group is rejected here because the First call below would otherwise throw.
            Parameter.Requires(camerasSameSerial.Any(), "SetupSequenceAsync");
            Parameter.RequiresNotNullOrWhiteSpace(password, "SetupSequenceAsync");

            // The per-device steps and every status callback use only this first entry, so the
            // other entries in the group are affected only through the disk and stream-profile
            // steps.
            var camera = camerasSameSerial.First();
            Log.Info("Starting install sequence for: {0}", camera);

            try
            {
                // Firmware runs first. skipDownloadToken reaches only this step; the later steps
                // are not given it.
                await firmwareInstallation.InstallFirmwareAsync(camera, productFirmware, installationStatus, skipDownloadToken); 
                await dnsInstallation.InstallDnsAsync(camera);
                await timeInstallation.InstallTimeAsync(camera);
                await frequencyInstallation.InstallCaptureFrequencyAsync(camera);
                await initialWebGuiParametersInstallation.SetParametersAsync(camera);
                await audioInstallation.InstallAudioAsync(camera);
                await statusInstallation.InstallStatusAsync(camera);
                

                // The callback is invoked on the caller's status handler before the slow SD card
                // step, so the caller can show progress.
                installationStatus(InstallationStatus.FormatSdCard, camera);
                // The disk step takes the whole group, and its result is the input to the
                // stream-profile step below, so the two must stay in this order.
                var disk = await diskInstallation.InstallDiskAsync(camerasSameSerial);

                installationStatus(InstallationStatus.Configuration, camera);
                await streamProfileActionRuleInstallation.InstallAsync(camerasSameSerial, disk);
                // CancellationToken.None is passed, so this step cannot be cancelled by the
                // caller's token.
                await remoteAccessInstallation.InstallRemoteAccessAsync(camera, password, CancellationToken.None);
                await userInstallation.InstallAdminAsync(camera, password);
                

                // ToList builds the results now, so the caller gets a fixed list rather than a
                // deferred query.
                return camerasSameSerial.Select(installCamera => new CameraResult(true, installCamera)).ToList();
            }
            catch (CameraInstallException exception)
            {
                Log.Warn("Install error on device: {0}, {1}", camera, exception);
                return camerasSameSerial.Select(installCamera => new CameraResult(false, installCamera)).ToList();
            }
            catch (NoContactException exception)
            {
                Log.Warn("Install error on device: {0}, {1}", camera, exception);
                return camerasSameSerial.Select(installCamera => new CameraResult(false, installCamera)).ToList();
            }
            finally
            {
                // Runs on success, on a handled failure and on an exception that propagates, so
                // the caller always receives Done for the first entry.
                installationStatus(InstallationStatus.Done, camera);
                Log.Info("Install sequence completed for: {0})", camera);
            }
        }
    }
}
