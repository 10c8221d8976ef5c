namespace Services.Components.InstallCameras.Private
{
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;

    /// <summary>
    ///     BRIDGE until the remote access issue (12) brings IAcapInstallService and IUpnpService, which
    ///     RemoteAccessInstallation needs: the camera is installed without remote access. Delete this
    ///     file, and RemoteAccessInstallation's Compile Remove line in the project, when they come in.
    /// </summary>
    internal class RemoteAccessInstallationBridge : IRemoteAccessInstallation
    {
        public Task InstallRemoteAccessAsync(InstallCamera device, string password, CancellationToken ct)
        {
            Log.Info("Remote access not installed on {0}", device);
            return TaskBuilder.FromIsCompleted();
        }
    }
}
