namespace Services.Components.InstallCameras
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Services.Components.Cameras;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     The members of <see cref="RemoteAccessInstallation" />.
    /// </summary>
    public interface IRemoteAccessInstallation
    {
        /// <summary>Install remote access.</summary>
        Task InstallRemoteAccessAsync(InstallCamera device, string password, CancellationToken ct);
    }
}
