namespace Services.Components.InstallCameras
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Services.Components.Cameras;
    using Services.Components.InstallCameras.Private;

    /// <summary>
    ///     Puts the remote access add-on on an installing camera the site does not have yet.
    /// </summary>
    public interface IRemoteAccessInstallation
    {
        /// <summary>Install remote access.</summary>
        Task InstallRemoteAccessAsync(InstallCamera device, string password, CancellationToken ct);
    }
}
