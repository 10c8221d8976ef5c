namespace Services.Components.RemoteAccess.Acap
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Vapix;

    using Services.Components.Cameras;
    using Services.Components.RemoteAccess.Acap.Private;

    /// <summary>
    ///     Installs the remote-access add-on on a camera and does its one-time setup.
    /// </summary>
    public interface IAcapInstallService
    {
        /// <summary>Checks sign-in and support, uploads and starts the add-on unless it is set up, then sets it up.</summary>
        Task<RemoteAccessInstallationResult> InstallConfigureAcapAsync(Camera camera, CancellationToken ct);

        /// <summary>Uploads and starts the add-on, without the sign-in check and the setup.</summary>
        Task<RemoteAccessInstallationResult> InstallAcapAsync(Camera camera, CancellationToken ct);

        /// <summary>Does the one-time setup once the add-on waits for it.</summary>
        Task<RemoteAccessInstallationResult> ConfigureAcapAsync(Camera camera, CancellationToken ct);

        /// <summary>Removes an installed add-on, then installs and sets it up again unless the password is empty or the default one.</summary>
        Task<RemoteAccessInstallationResult> ReinstallAcapAsync(Camera camera, string password, CancellationToken ct);
    }

    /// <summary>
    ///     Tells the state of the add-on on a camera.
    /// </summary>
    public interface IAcapStatusService
    {
        /// <summary>Gives the add-on's state; camera failures give NoContact, InvalidCredentials or Error.</summary>
        Task<AcapStatus> GetStatusAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Brings the add-on on a camera up to the version the client carries.
    /// </summary>
    public interface IAcapUpgradeService
    {
        /// <summary>Backs up and installs the carried add-on when the camera's is older.</summary>
        Task<AcapUpgradeStatus> UpgradeAcapAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Starts and stops the add-on.
    /// </summary>
    public interface IAcapStartStopService
    {
        /// <summary>Starts it; Running when it runs.</summary>
        Task<AcapStatus> StartAsync(VapixDevice device, CancellationToken ct);

        /// <summary>Stops it; Stopped when it stopped.</summary>
        Task<AcapStatus> StopAsync(VapixDevice device, CancellationToken ct);
    }

    /// <summary>
    ///     Uploads and removes the add-on's package.
    /// </summary>
    public interface IAcapUploadRemoveService
    {
        /// <summary>Uploads the package the characteristics name, then starts it.</summary>
        Task<AcapStatus> UploadStartAsync(VapixDevice device, AcapCharacteristics characteristics, CancellationToken ct);

        /// <summary>Uploads over a remote connection, which the upload may cut; failures are only logged.</summary>
        Task UploadRemotelyAsync(VapixDevice device, AcapCharacteristics characteristics, CancellationToken ct);

        /// <summary>Removes the add-on; NotRunning when removed.</summary>
        Task<AcapStatus> RemoveAsync(VapixDevice device, CancellationToken ct);
    }

    /// <summary>
    ///     Tells from the camera's one-time setup parameter whether the add-on waits for its setup.
    /// </summary>
    public interface IOnetimeSetupStatusService
    {
        /// <summary>True when the add-on waits for its setup.</summary>
        Task<bool> IsAcapWaitingToBeConfiguredAsync(Camera camera, CancellationToken ct);

        /// <summary>Polls until the add-on waits for its setup; false on timeout, cancellation or a camera error.</summary>
        Task<bool> IsAcapReadyForOneTimeSetupAsync(Camera camera, CancellationToken ct);
    }

    /// <summary>
    ///     Tells whether the add-on on a camera has its one-time setup.
    /// </summary>
    public interface IAcapConfigurationCheckService
    {
        /// <summary>True when the camera's one-time setup parameter is "1".</summary>
        Task<bool> IsAcapConfiguredAsync(Camera camera, CancellationToken ct);
    }
}
