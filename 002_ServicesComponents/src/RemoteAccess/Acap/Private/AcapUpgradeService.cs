/*
 * Decides, for one camera, whether the installed ACAP must be upgraded, and performs the upgrade
 * if so. It does this by comparing the installed version with the bundled version reported for
 * that camera. UpgradeAcapAsync reads the installed version and then the bundled version. It first
 * checks for an installed major version ahead of the bundled one, then for an older installed
 * version. In the second case it requests a backup and installs the bundled ACAP only after a
 * successful backup. A failed upgrade is classified by whether the major versions match and
 * whether the camera is remote. The listed expected exception types, including cancellation, are
 * turned into status values.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

using Telvonex.Vapix;
using Telvonex.Web;

using Services.Components.Cameras;
using Services.Components.RemoteAccess.Certificates;
using Services.Components.RemoteAccess.Private;

namespace Services.Components.RemoteAccess.Acap.Private
{
    /// <summary>
    /// Service responsible for handling upgrade of the ACAP on a camera.
    /// </summary>
    internal class AcapUpgradeService : IAcapUpgradeService
    {
        #region members
        /// <summary>
        /// Collaborators are set once in the constructor and never reassigned, so the service holds
        /// no per-camera state between calls.
        /// </summary>
        private readonly IAcapInstallService acapInstallService;
        private readonly IAcapCharacteristicsLookup acapCharacteristicsLookup;
        private readonly IAcapVersionService acapVersionService;
        private readonly IRemoteAccessInformationService remoteAccessInformationService;
        private readonly IAcapBackupService acapBackupService;

        #endregion // members

        #region .ctor
        public AcapUpgradeService(IAcapInstallService acapInstallService,
                                    IAcapCharacteristicsLookup acapCharacteristicsLookup,
                                    IAcapVersionService acapVersionService,
                                    IRemoteAccessInformationService remoteAccessInformationService,
                                    IAcapBackupService acapBackupService)
        {
            this.acapInstallService = acapInstallService;
            this.acapCharacteristicsLookup = acapCharacteristicsLookup;
            this.acapVersionService = acapVersionService;
            this.remoteAccessInformationService = remoteAccessInformationService;
            this.acapBackupService = acapBackupService;
        }
        #endregion // .ctor

        /// <summary>
        /// Checks if the camera's installed ACAP is up-to-date with the bundled ACAP,
        /// and is allowed to be upgraded on the camera.
        /// If not it will attempt to update the ACAP on the camera.
        /// </summary>
        /// <param name="camera">Camera to check and upgrade ACAP on</param>
        /// <param name="ct">Cancellation token for cancelling the upgrade process</param>
        public Task<AcapUpgradeStatus> UpgradeAcapAsync(Camera camera, CancellationToken ct)
        {
            return Log.Context(async () =>
            {
                Log.Info("Check if ACAP upgrade is needed for camera {0}", camera);
                Parameter.RequiresNotNull(camera, () => camera);

                try
                {
                    // The installed version is fetched before the bundled one. A VapixException
                    // from the bundled lookup arrives here rewrapped as
                    // RemoteAccessUpgradeException and ends as UnknownAcapCompatibility.
                    var acapVersion = await acapVersionService.GetVersionAsync(camera, ct);
                    var bundledVersion = await GetBundledAcapVersionAsync(camera, ct);

                    Log.Debug("Installed ACAP version: {0}, Bundled ACAP version: {1}", acapVersion, bundledVersion);

                    // This check runs first because a newer installed major also fails IsAcapOld
                    // and would otherwise report NoNeedToUpgrade. For example, installed 3.1 with
                    // bundled 2.5 returns ClientUpgradeNeeded, while installed 2.7 with bundled
                    // 2.5 passes both checks and returns NoNeedToUpgrade.
                    if (IsClientOld(acapVersion, bundledVersion, camera))
                    {
                        return AcapUpgradeStatus.ClientUpgradeNeeded;
                    }

                    if (IsAcapOld(acapVersion, bundledVersion, camera))
                    {
                        var success = await UpgradeAcapInternalAsync(camera, ct);

                        if (success)
                        {
                            return AcapUpgradeStatus.UpgradedSuccessfully;
                        }

                        // Reached when the backup was refused or the install reported NotSupported
                        // or Failed; the method then picks which failure status to return.
                        return HandleFailedUpgrade(camera, acapVersion, bundledVersion);
                    }

                    return AcapUpgradeStatus.NoNeedToUpgrade;
                }
                catch (MissingCredentialsException ex)
                {
                    // Each expected failure below logs only the message and reports
                    // UnknownAcapCompatibility instead of throwing. Exception types not listed
                    // still propagate through the returned task.
                    Log.Warn("Credentials could not be found for: {0}, {1}", camera, ex.Message);
                    return AcapUpgradeStatus.UnknownAcapCompatibility;
                }
                catch (TelvonexWebException ex)
                {
                    Log.Warn("Remote Access ACAP version could not be fetched for: {0}, {1}", camera, ex.Message);
                    return AcapUpgradeStatus.UnknownAcapCompatibility;
                }
                catch (NoContactException ex)
                {
                    Log.Warn("No contact when trying to upgrade Remote Access ACAP for: {0}. {1}", camera, ex.Message);
                    return AcapUpgradeStatus.UnknownAcapCompatibility;
                }
                catch (RemoteAccessUpgradeException ex)
                {
                    Log.Warn("Remote Access ACAP upgrade failed for: {0}. {1}", camera, ex.Message);
                    return AcapUpgradeStatus.UnknownAcapCompatibility;
                }
                catch (CertificateException ex)
                {
                    // Unlike the other handlers, this one passes the whole exception to the log
                    // rather than only its message.
                    Log.Warn("Certificate error when getting information about the Remote Access ACAP for: {0}. {1}", camera, ex);
                    return AcapUpgradeStatus.UnknownAcapCompatibility;
                }
                catch (OperationCanceledException ex)
                {
                    // Because TaskCanceledException derives from OperationCanceledException, a
                    // cancelled await anywhere in the flow lands here and yields Canceled.
                    Log.Info("Upgrading the Remote Access ACAP was cancelled for: {0}", camera);
                    Log.Debug(ex);
                    return AcapUpgradeStatus.Canceled;
                }
            });
        }

        /// <summary>
        /// By the time this runs, the installed major can only be equal to or below the bundled
        /// major, because a higher installed major returned earlier. Installed 2.3 with bundled 2.5
        /// gives FailedToUpgradeCompatibleCamera. Installed 1.9 with bundled 2.0 gives
        /// FailedToUpgradeIncompatibleLocalCamera, or FailedToUpgradeIncompatibleRemoteCamera if
        /// the camera is remote.
        /// </summary>
        private AcapUpgradeStatus HandleFailedUpgrade(Camera camera, Version acapVersion, Version bundledVersion)
        {
            Log.Warn("Upgrading acap from v{0} to v{1} failed on camera {2}", acapVersion, bundledVersion, camera);

            // If client is upgrade enabled we can allow the upgrade to fail
            if (acapVersion.Major == bundledVersion.Major)
            {
                return AcapUpgradeStatus.FailedToUpgradeCompatibleCamera;
            }

            // If client is not upgrade enabled we can't recover
            if (!remoteAccessInformationService.IsRemote(camera))
            {
                return AcapUpgradeStatus.FailedToUpgradeIncompatibleLocalCamera;
            }

            return AcapUpgradeStatus.FailedToUpgradeIncompatibleRemoteCamera;
        }

        /// <summary>
        /// Maps the install result to a boolean: NotSupported and Failed both become false and are
        /// handled like a failed backup. Any other enum value throws the exception built by
        /// Asserter.FailException rather than returning.
        /// </summary>
        private async Task<bool> InstallBundledAcapAsync(Camera camera, CancellationToken ct)
        {
            var result = await acapInstallService.InstallAcapAsync(camera, ct);

            switch (result)
            {
                case RemoteAccessInstallationResult.Successfully:
                    Log.Info("Remote Access ACAP was successfully installed for camera {0}", camera);
                    return true;
                case RemoteAccessInstallationResult.NotSupported:
                case RemoteAccessInstallationResult.Failed:
                    return false;
                default:
                    throw Asserter.FailException("Unsupported result: {0}", result);
            }
        }

        /// <summary>
        /// Install is attempted only after the backup request reports Success. Every other backup
        /// result skips installation and returns false, which sends the caller into
        /// HandleFailedUpgrade.
        /// </summary>
        private async Task<bool> UpgradeAcapInternalAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, () => camera);

            // Back up ACAP before trying to upgrade
            var backupResult = await acapBackupService.RequestBackupAsync(camera, ct);

            if (backupResult == AcapBackupRequestResult.Success)
            {
                Log.Info("Upgrading Remote Access ACAP for. {0}", camera);
                return await InstallBundledAcapAsync(camera, ct);
            }

            Log.Warn("Failed to upgrade Remote Access ACAP.{0}. {1} ", camera, backupResult);
            return false;
        }

        /// <summary>
        /// Only VapixException is translated here, so UpgradeAcapAsync can catch it as
        /// RemoteAccessUpgradeException. Other exceptions from the lookup pass through unchanged.
        /// </summary>
        private async Task<Version> GetBundledAcapVersionAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                var characteristics = await acapCharacteristicsLookup.GetAcapCharacteristicsAsync(camera, ct);
                return characteristics.BundledRemoteAccessApplicationVersion;
            }
            catch (VapixException ex)
            {
                Log.Warn("Error getting parameters for the acap characteristics {0}. {1}", camera, ex);
                throw new RemoteAccessUpgradeException("Failed to get bundled version for camera " + camera, ex);
            }
        }

        /// <summary>
        /// Only the Major component is compared, so installed 2.9 against bundled 2.1 is not
        /// treated as a client problem.
        /// </summary>
        private static bool IsClientOld(Version acapVersion, Version bundledVersion, Camera camera)
        {
            if (acapVersion.Major > bundledVersion.Major)
            {
                Log.Info(
                        "Remote Access ACAP major version newer than bundled for camera {0}. Client upgrade needed. Remote Access ACAP version = {1}, bundled = {2}",
                        camera, acapVersion, bundledVersion);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses System.Version ordering: Major, then Minor, Build and Revision in turn. Undefined
        /// components count as -1, so installed 2.5 compares as older than bundled 2.5.0 and
        /// triggers an upgrade.
        /// </summary>
        private static bool IsAcapOld(Version acapVersion, Version bundledVersion, Camera camera)
        {
            if (acapVersion < bundledVersion)
            {
                Log.Info(
                        "Remote Access ACAP version older than bundled for camera {0}. Remote Access ACAP version = {1}, bundled = {2}",
                        camera, acapVersion, bundledVersion);
                return true;
            }
            return false;
        }
    }
}
