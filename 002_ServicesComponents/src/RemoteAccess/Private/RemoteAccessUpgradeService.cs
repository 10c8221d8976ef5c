/*
 * Upgrades the remote-access ACAP on the site's cameras at most once per client major.minor
 * version and records that in a persisted setting. UpgradeRemoteAccessAcapAsync stops early when
 * there are no token credentials or when the stored version equals the running assembly's.
 * Otherwise it upgrades each distinct device in parallel and folds the statuses into one result.
 * The setting is the shared state: IsSiteRemoteAccessUpgraded reads it, and
 * SetRemoteAccessUpgradedForSite overwrites it only when every status counts as up to date.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Services.Components.Cameras;
using Services.Components.InternetAccess.OAuth;
using Services.Components.RemoteAccess.Acap;

namespace Services.Components.RemoteAccess.Private
{
    internal class RemoteAccessUpgradeService : IRemoteAccessUpgradeService
    {
        private readonly IAcapUpgradeService acapUpgradeService;
        private readonly IRemoteAccessSetting remoteAccessSetting;
        private readonly ITokenCredentialsService tokenCredentialsService;

        public RemoteAccessUpgradeService(IAcapUpgradeService acapUpgradeService,
            IRemoteAccessSetting remoteAccessSetting, ITokenCredentialsService tokenCredentialsService)
        {
            this.acapUpgradeService = acapUpgradeService;
            this.remoteAccessSetting = remoteAccessSetting;
            this.tokenCredentialsService = tokenCredentialsService;
        }

        public async Task<RemoteAccessUpgradeResult> UpgradeRemoteAccessAcapAsync(IEnumerable<Camera> cameras,
            CancellationToken ct)
        {
            Parameter.RequiresNotNull(cameras);

            // The whole check runs on the thread pool, and ct is also handed to each per-device
            // upgrade.
            return await Task.Run(async () =>
            {
                Log.Info("Check if ACAPs should be upgraded for this site");

                if (!tokenCredentialsService.HasCredentials)
                {
                    Log.Info("Site is not synced with MyTelvonex");
                    return RemoteAccessUpgradeResult.Ok;
                }

                var siteRemoteAccessUpgraded = IsSiteRemoteAccessUpgraded();

                if (siteRemoteAccessUpgraded)
                {
                    Log.Info("Site is already upgraded");
                    return RemoteAccessUpgradeResult.Ok;
                }

                var upgradeStatusAllAcaps = await UpgradeRemoteAccessAsync(cameras, ct);

                // ClientUpgradeNeeded is checked before the incompatible-remote case, so it wins
                // when both occur. Both return before the setting is written, so the upgrade is
                // tried again on the next call.
                if (upgradeStatusAllAcaps.Any(x => x == AcapUpgradeStatus.ClientUpgradeNeeded))
                {
                    Log.Warn("Client upgrade needed");
                    return RemoteAccessUpgradeResult.ClientUpgradeNeeded;
                }

                if (upgradeStatusAllAcaps.Any(x => x == AcapUpgradeStatus.FailedToUpgradeIncompatibleRemoteCamera))
                {
                    Log.Warn("ACAPs cannot be upgraded for at least one camera and the camera is remote");
                    return RemoteAccessUpgradeResult.AcapIncompatibleAndRemote;
                }

                // All is true for an empty array, so a call with no cameras marks the site as
                // upgraded. Any other status leaves the setting unwritten, but the result is still
                // Ok.
                if (upgradeStatusAllAcaps.All(x => x == AcapUpgradeStatus.UpgradedSuccessfully ||
                                                   x == AcapUpgradeStatus.NoNeedToUpgrade ||
                                                   x == AcapUpgradeStatus.UnknownAcapCompatibility))
                {
                    Log.Info("ACAPs are up to date");
                    SetRemoteAccessUpgradedForSite();
                }
                else
                {
                    Log.Warn("It was not possible to upgrade all ACAPs");
                }

                return RemoteAccessUpgradeResult.Ok;
            }, ct);
        }

        /// <summary>
        /// One upgrade task per device is started before any is awaited. WhenAll returns the
        /// statuses in device order, and an exception from any task surfaces here.
        /// </summary>
        private async Task<AcapUpgradeStatus[]> UpgradeRemoteAccessAsync(IEnumerable<Camera> cameras, CancellationToken ct)
        {
            var devices = GetDistinctDevices(cameras);

            var upgradeRemoteAccessTasks = new List<Task<AcapUpgradeStatus>>();
            foreach (var device in devices)
            {
                upgradeRemoteAccessTasks.Add(acapUpgradeService.UpgradeAcapAsync(device, ct));
            }

            return await Task.WhenAll(upgradeRemoteAccessTasks);
        }

        private static IEnumerable<Camera> GetDistinctDevices(IEnumerable<Camera> cameras)
        {
            // Cameras that share a serial number count as one device, so a device listed several
            // times is upgraded only once.
            return cameras.Distinct((camera, camera1) => camera.SerialNumber == camera1.SerialNumber);
        }

        private bool IsSiteRemoteAccessUpgraded()
        {
            var accVersion = GetAccVersion();
            var remoteAccessSettingsSerializable = remoteAccessSetting.Value;

            // A missing setting means the site has never been recorded as upgraded.
            return remoteAccessSettingsSerializable != null &&
                   accVersion == remoteAccessSettingsSerializable.LatestAccVersionRemoteAccessUpgraded;
        }

        private void SetRemoteAccessUpgradedForSite()
        {
            // Replaces the whole settings object rather than updating a field, and WriteSetting
            // then persists it.
            remoteAccessSetting.Value = new RemoteAccessSettingsSerializable
            {
                LatestAccVersionRemoteAccessUpgraded = GetAccVersion()
            };
            remoteAccessSetting.WriteSetting();
        }

        private static System.Version GetAccVersion()
        {
            var accclientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return new System.Version(accclientVersion.Major, accclientVersion.Minor);
        }
    }
}
