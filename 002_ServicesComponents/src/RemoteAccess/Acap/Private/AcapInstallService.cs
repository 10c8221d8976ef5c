namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;

    using System.Threading;
    using System.Threading.Tasks;

    using Components.Cameras;
    using Components.InternetAccess.OAuth;
    using Private.Characteristics;

    /// <summary>
    /// Coordinates installing, configuring and reinstalling the Remote Access ACAP on a camera by
    /// chaining the injected services. Each public method turns those steps into a single
    /// RemoteAccessInstallationResult. Its only state is the readonly services set in the
    /// constructor.
    /// </summary>
    internal class AcapInstallService : IAcapInstallService
    {
        private readonly IAcapConfigurationCheckService acapConfigurationCheckService;
        private readonly IAcapUploadRemoveService acapUploadRemoveService;
        private readonly IAcapConfigurationService acapConfigurationService;
        private readonly IAcapCharacteristicsLookup acapCharacteristicsLookup;
        private readonly IOnetimeSetupStatusService onetimeSetupStatusService;
        private readonly IAcapConnectionService acapConnectionService;
        private readonly IRemoteAccessInformationService remoteAccessInformationService;
        private readonly ITokenCredentialsService tokenCredentialsService;
        private readonly IAcapStatusService acapStatusService;

        public AcapInstallService(
            IAcapConfigurationCheckService acapConfigurationCheckService,
            IAcapUploadRemoveService acapUploadRemoveService,
            IAcapConfigurationService acapConfigurationService,
            IAcapCharacteristicsLookup acapCharacteristicsLookup,
            IOnetimeSetupStatusService onetimeSetupStatusService,
            IAcapConnectionService acapConnectionService,
            IRemoteAccessInformationService remoteAccessInformationService,
            ITokenCredentialsService tokenCredentialsService,
            IAcapStatusService acapStatusService)
        {
            this.acapConfigurationCheckService = acapConfigurationCheckService;
            this.acapUploadRemoveService = acapUploadRemoveService;
            this.acapConfigurationService = acapConfigurationService;
            this.acapCharacteristicsLookup = acapCharacteristicsLookup;
            this.onetimeSetupStatusService = onetimeSetupStatusService;
            this.acapConnectionService = acapConnectionService;
            this.remoteAccessInformationService = remoteAccessInformationService;
            this.tokenCredentialsService = tokenCredentialsService;
            this.acapStatusService = acapStatusService;
        }

        /// <summary>
        /// This method is not async itself, so a null camera throws synchronously before any task
        /// is created. The logged body checks, in order: sign-in credentials, ACAP support, whether
        /// the ACAP is already configured, then upload and configuration. Each check that fails
        /// returns early, so no upload happens for a camera that is unsupported or already
        /// configured.
        /// </summary>
        public Task<RemoteAccessInstallationResult> InstallConfigureAcapAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);

            return Log.Context(
                async () =>
                    {
                        Log.Info("Start configuring remote access");

                        // Without stored token credentials the method returns Failed before any
                        // request is made to the camera.
                        if (tokenCredentialsService.HasCredentials == false)
                        {
                            Log.Info(
                                "Not signed in to MyTelvonex, Remote Access ACAP will not be installed, {0}", camera);
                            return RemoteAccessInstallationResult.Failed;
                        }

                        // A VapixException during the lookup does not reach this point, because
                        // the helper turns it into a fallback characteristics object that still
                        // passes through the support check.
                        var acapCharacteristics = await GetAcapCharacteristicsAsync(camera, ct);
                        if (acapCharacteristics.SupportsRemoteAccessAcap == false)
                        {
                            return RemoteAccessInstallationResult.NotSupported;
                        }

                        if (await IsAcapConfiguredAsync(camera, ct))
                        {
                            return RemoteAccessInstallationResult.AlreadyInstalled;
                        }

                        // The AcapStatus returned by the upload is not inspected here, so
                        // configuration is attempted whatever the upload reports.
                        await UploadAndStartAcapAsync(camera, acapCharacteristics, ct);

                        return await ConfigureAcapAsync(camera, ct);
                    });
        }

        /// <summary>
        /// Installs the ACAP without configuring it. A remote camera is judged by a later
        /// connectivity test, while a local camera is judged by the status the upload reports.
        /// </summary>
        public async Task<RemoteAccessInstallationResult> InstallAcapAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);

            var acapCharacteristics = await GetAcapCharacteristicsAsync(camera, ct);

            if (!acapCharacteristics.SupportsRemoteAccessAcap)
            {
                return RemoteAccessInstallationResult.NotSupported;
            }

            // Remote cameras take a separate upload path, and success is decided only by whether
            // the ACAP can be reached afterwards.
            if (remoteAccessInformationService.IsRemote(camera))
            {
                await UploadAcapRemoteleyAsync(camera, acapCharacteristics, ct);
                return await WaitForRemoteAccessConnectionAsync(camera, ct);
            }

            var uploadStartResult = await UploadAndStartAcapAsync(camera, acapCharacteristics, ct);

            // Both Success and Running count as installed. For example, uploading to a camera
            // where the ACAP is already running still returns Successfully, while any other status
            // falls through to Failed.
            if (uploadStartResult == AcapStatus.Success || uploadStartResult == AcapStatus.Running)
            {
                Log.Info("Remote Access ACAP was successfully installed locally.");
                return RemoteAccessInstallationResult.Successfully;
            }

            Log.Warn("Failed to upload Remote Access ACAP. {0}", uploadStartResult);
            return RemoteAccessInstallationResult.Failed;
        }

        /// <summary>
        /// Runs the one-time setup only after the readiness check passes. If it passes, the setup
        /// service's result is returned unchanged.
        /// </summary>
        public async Task<RemoteAccessInstallationResult> ConfigureAcapAsync(Camera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);

            return await Log.Context(
                async () =>
                    {
                        Log.Debug("Cofiguring Remote Access ACAP");

                        if (await IsAcapReadyForOneTimeSetupAsync(camera, ct) == false)
                        {
                            return RemoteAccessInstallationResult.Failed;
                        }

                        return await acapConfigurationService.SetupRemoteAccessAsync(camera, ct);
                    });
        }

        /// <summary>
        /// Removes any existing ACAP, then reinstalls it only when a usable password is given. For
        /// example, with an empty password an installed ACAP is removed and Unknown is returned,
        /// leaving the camera with no ACAP.
        /// </summary>
        public async Task<RemoteAccessInstallationResult> ReinstallAcapAsync(
            Camera camera,
            string password,
            CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera);

            var acapStatus = await acapStatusService.GetStatusAsync(camera, ct);

            // Any status other than NotInstalled triggers removal, so unknown or failed states are
            // also cleared before reinstalling.
            if (acapStatus != AcapStatus.NotInstalled)
            {
                var device = CameraConvert.ToVapixDevice(camera);
                await acapUploadRemoveService.RemoveAsync(device, ct);
            }

            // Both the default password and an empty or null one skip reinstallation.
            if (password != DefaultCredentials.DefaultTelvonexPassword
                && !string.IsNullOrEmpty(password))
            {
                // CancellationToken.None is passed, so the caller's token cannot cancel the
                // reinstall once the removal has finished.
                return await InstallConfigureAcapAsync(camera, CancellationToken.None);
            }

            return RemoteAccessInstallationResult.Unknown;
        }

        /// <summary>
        /// Makes a single connectivity test and maps its boolean directly to Successfully or
        /// Failed.
        /// </summary>
        async Task<RemoteAccessInstallationResult> WaitForRemoteAccessConnectionAsync(
            Camera camera,
            CancellationToken ct)
        {
            var isConnected = await acapConnectionService.TestConnectivityAsync(camera, ct, 6);
            if (isConnected)
            {
                Log.Info("Remote Access ACAP was successfully installed remotely on camera {0}", camera);
                return RemoteAccessInstallationResult.Successfully;
            }

            Log.Warn("Failed to connect to Remote Access ACAP after remote installation on camera {0}", camera);
            return RemoteAccessInstallationResult.Failed;
        }

        Task<bool> IsAcapReadyForOneTimeSetupAsync(Camera camera, CancellationToken ct)
        {
            return onetimeSetupStatusService.IsAcapReadyForOneTimeSetupAsync(camera, ct);
        }

        async Task UploadAcapRemoteleyAsync(
            Camera camera,
            AcapCharacteristics acapCharacteristics,
            CancellationToken ct)
        {
            // The VapixDevice is built here from the camera's address, port and credentials,
            // whereas ReinstallAcapAsync obtains its device through CameraConvert.
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            await acapUploadRemoveService.UploadRemotelyAsync(device, acapCharacteristics, ct);
        }

        async Task<AcapStatus> UploadAndStartAcapAsync(
            Camera camera,
            AcapCharacteristics characteristics,
            CancellationToken ct)
        {
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            return await acapUploadRemoveService.UploadStartAsync(device, characteristics, ct);
        }

        /// <summary>
        /// Only a VapixException is caught and logged, and it is replaced by
        /// UnknownArchitectureCharacteristics, so that lookup failure does not throw to callers.
        /// Any other exception type still propagates.
        /// </summary>
        async Task<AcapCharacteristics> GetAcapCharacteristicsAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                return await acapCharacteristicsLookup.GetAcapCharacteristicsAsync(camera, ct);
            }
            catch (VapixException exception)
            {
                Log.Error("Error getting parameters for the acap characteristics {0}. {1}", camera, exception);
                return new UnknownArchitectureCharacteristics();
            }
        }

        /// <summary>
        /// Used by InstallConfigureAcapAsync to return AlreadyInstalled instead of uploading again.
        /// </summary>
        async Task<bool> IsAcapConfiguredAsync(Camera camera, CancellationToken ct)
        {
            return await acapConfigurationCheckService.IsAcapConfiguredAsync(camera, ct);
        }
    }
}
