namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Services.Components.Cameras;

    /// <summary>
    ///     Does the add-on's one-time setup over TLS.
    /// </summary>
    internal interface IAcapConfigurationService
    {
        /// <summary>Sends salt, address and device token; the expected failures give Failed.</summary>
        Task<RemoteAccessInstallationResult> SetupRemoteAccessAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Reads which add-on package fits a camera.
    /// </summary>
    public interface IAcapCharacteristicsLookup
    {
        /// <summary>Gives the characteristics of the camera's architecture and embedded development version.</summary>
        Task<AcapCharacteristics> GetAcapCharacteristicsAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Waits for a camera to answer again.
    /// </summary>
    internal interface IAcapConnectionService
    {
        /// <summary>True once the camera answers, within the given number of attempts.</summary>
        Task<bool> TestConnectivityAsync(Camera camera, CancellationToken ct, int attempts);
    }

    /// <summary>
    ///     Reads the version of the add-on on a camera.
    /// </summary>
    internal interface IAcapVersionService
    {
        /// <summary>Gives the installed version; throws <see cref="RemoteAccessUpgradeException" /> when there is none.</summary>
        Task<Version> GetVersionAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Asks the add-on to back up its setup before an upgrade.
    /// </summary>
    internal interface IAcapBackupService
    {
        Task<AcapBackupRequestResult> RequestBackupAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     How long to wait for the add-on to be ready for its setup, and how often to look.
    /// </summary>
    internal interface ISetupReadyTimeoutProvider
    {
        TimeSpan Timeout { get; }

        TimeSpan PollingInterval { get; }
    }

    internal class SetupReadyTimeoutProvider : ISetupReadyTimeoutProvider
    {
        public TimeSpan Timeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        public TimeSpan PollingInterval
        {
            get { return TimeSpan.FromSeconds(1); }
        }
    }
}
